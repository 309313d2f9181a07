/*
 * Lets async code show a form modally, returning the form's DialogResult instead of showing it
 * when one is already set.
 */
namespace DALVALIX.Xero.OAuth2.Internal.Controls
{
    using System.Threading.Tasks;
    using System.Windows.Forms;

    internal static class FormExtensions
    {
        public static async Task<DialogResult> ShowDialogAsync(this Form form)
        {
            await Task.Delay(0).ConfigureAwait(false);

            if (form.DialogResult != DialogResult.None)
            {
                return form.DialogResult;
            }

            return form.ShowDialog();
        }
    }
}
