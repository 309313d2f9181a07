/*
 * Declares a read-write nullable integer Id for identifiable objects.
 */
using System;

namespace lanvevel
{
    public interface IIdentifiable
    {
        Nullable<int> Id { get; set; }  // int? <=> Nullable<int>
    }
}
