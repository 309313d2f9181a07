/*
 * Picks the form path, definition and version pieces for a HISO module. CLAIM and CareSelect get
 * their own classes, and any other module gets NoModuleUrl, whose pieces are all empty.
 */
namespace quariria.ext
{
    public class ModuleSpecificUrlFactory : IModuleSpecificUrlFactory
    {
        readonly HISOConstants.HisoModules _module;

        public ModuleSpecificUrlFactory(HISOConstants.HisoModules module)
        {
            _module = module;
        }

        public IModuleSpecificUrl GetModuleSpecificObject()
        {
            switch (_module)
            {
                case HISOConstants.HisoModules.CLAIM:
                    return new Acc45Url();
                case HISOConstants.HisoModules.CareSelect:
                    return new CareSelect();
                default:
                    return new NoModuleUrl();
            }
        }
    }
}
