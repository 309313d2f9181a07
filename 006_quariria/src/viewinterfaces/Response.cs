/*
 * Lists the four answers a dialog can return: Yes, No, OK, Cancel.
 */
namespace quariria.viewinterfaces
{
    public enum Response { Yes, No, OK, Cancel };
}
