// The fixed-size string buffers whose capacities Module1's strcpy_s and wcscpy_s wrappers name.
internal static unsafe class a
{
    internal struct da { internal fixed sbyte Value[528]; }
    internal struct db { internal fixed char Value[260]; }
    internal struct de { internal fixed sbyte Value[1326]; }
    internal struct ds { internal fixed sbyte Value[257]; }
    internal struct fa { internal fixed sbyte Value[1056]; }
    internal struct df { internal fixed sbyte Value[256]; }
}
