/*
 * Returns a new HisoUrlMaker with its default session and version pieces.
 */
namespace quariria.ext
{
    public class HISOUrlMakerFactory : IUrlMakerFactory
    {
        public IUrlMaker GetUrlMakerObject()
        {
            return new HisoUrlMaker();
        }
    }
}
