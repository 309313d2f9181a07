/*
 * Writes one entry to the HISO log procedure, including the module ids that DataStoreHelper.LogMe
 * leaves out.
 */
using lanvevel;

namespace quariria.ext
{
    public static class HISOUtilities
    {
        public static void Log(string module, int? moduleId, int? masterId, string logTitle, string fullDescription)
        {
            DatabaseExtensions.with(
                "exec dbo.AddToHisoLog",
                "", 
                logTitle,
                fullDescription,
                module,
                moduleId,
                masterId);
        }
    }
}
