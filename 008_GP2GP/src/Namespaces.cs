// Namespaces that some files import but from which nothing is used: declared empty so the imports resolve.
namespace MimeExport { }

namespace GP2GP.Rendering { }
