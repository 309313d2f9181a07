// Namespaces that files import but take nothing from: the host program's user-interface and
// service layers, which are not part of this library, and outside libraries that are not
// available here. Each is declared empty so that the imports resolve.

namespace quariria.views { }
namespace quariria.viewhandlers { }
namespace quariria.datahandlers { }
namespace quariria.viewmodels.image { }
namespace quariria.viewmodels.direct { }
namespace quariria.viewmodels.dd_Letter { }
namespace quariria.controls.TextBox { }
namespace quariria.controls.Panel.RecordEvents { }
namespace quariria.controls.Images { }
namespace quariria.report { }
namespace quariria.splwaxing { }
namespace quariria.util { }
namespace quariria.service { }
namespace quariria.misc { }
namespace quariria.html { }
namespace quariria.hm { }
namespace quariria.core { }
namespace quariria.contracts.util { }
namespace quariria.application { }
namespace quariria.BaseClasses { }
namespace quariria.HEXServices { }
namespace quariria.exportHelper { }
namespace quariria.JsonConverters { }
namespace quariria.XmlEHRV2Library { }
namespace quariria.MedicareAustralia.Models { }
namespace quariria.helpers.Interfaces { }
namespace quariria.MedicareClaiming.Base { }
namespace lanvevel.DataTables { }
namespace lanvevel.sql { }
namespace lanvevel.rtf_to_text { }
namespace lanvevel.logger { }
namespace hmctrl.Controls.Images { }
namespace hmbusiness.db_wrapper { }
namespace hmmedicare { }
namespace hm.Classes { }
namespace hldll { }
namespace ws { }
namespace Xceed.Zip { }
namespace ELLERA.Common.Logging { }
namespace ELLERA.Common.Requests { }
namespace ELLERA.Common.Response { }
namespace ELLERA.XmlEHRV2Library { }
namespace CYSATEC.ELLERA.XmlEHRV2Library { }
namespace symebex.helpers { }
namespace symebex.models { }
namespace SimpleMVVMExample { }
namespace dravodor.ws { }

namespace quariria.common
{
    /// <summary>
    /// The plug-in definition of the host program; the pick lists import it statically.
    /// </summary>
    public static class PluginDef { }
}
