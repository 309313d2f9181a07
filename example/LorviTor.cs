using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;
using System.Xml.Serialization;
using LorviTor;

namespace Example
{
    // Part 005: host the HISO forms session service, and call it as a forms engine does.
    internal static partial class Program
    {
        private static void AddLorviTor()
        {
            Add("forms-service", "<port>", a =>
            {
                var service = new FormSessionPortType { HisoService = new FormsHostBackend() };
                // 006 builds the forms engine's callback URL as http://<host>:<port>/LorviTors.
                using (var host = new ServiceHost(service, new Uri("http://127.0.0.1:" + int.Parse(a[0]) + "/LorviTors")))
                {
                    host.AddServiceEndpoint(typeof(IFormSessionPortType), new BasicHttpBinding(), "");
                    host.Description.Behaviors.Add(new ServiceMetadataBehavior { HttpGetEnabled = true });
                    host.Open();
                    Console.WriteLine("listening at " + host.BaseAddresses[0] + " (Enter stops)");
                    Console.ReadLine();
                    host.Close();
                }
                return 0;
            });
            Add("forms-call", "<port> <operation> [request values in order]", a =>
            {
                var factory = new ChannelFactory<IFormSessionPortType>(new BasicHttpBinding(), "http://127.0.0.1:" + int.Parse(a[0]) + "/LorviTors");
                var forms = factory.CreateChannel();
                string Arg(int i) => a.Length > i ? a[i] : null;
                object reply;
                try
                {
                    switch (a[1])
                    {
                        case "getVersion": reply = forms.getVersion(new getVersionRequest1(Arg(2))).@return; break;
                        case "getDeliveryOptions": reply = forms.getDeliveryOptions(new getDeliveryOptionsRequest1(Arg(2))).@return; break;
                        case "getData": reply = forms.getData(new getDataRequest1(Arg(2), Data(Arg(3)))).@return; break;
                        case "saveContainer":
                            reply = forms.saveContainer(new saveContainerRequest1(Arg(2), Arg(3), Data(Arg(4)), Arg(5), Arg(6), Arg(7),
                                Arg(8) == "true", Arg(9) == "true")).@return;
                            break;
                        case "getFormView": reply = forms.getFormView(new getFormViewRequest1(Arg(2), Arg(3))).@return; break;
                        case "processAction": reply = forms.processAction(new processActionRequest1(Arg(2), Arg(3), Data(Arg(4))?.Any[0])).@return; break;
                        default: Console.WriteLine("unknown operation " + a[1]); return 1;
                    }
                }
                catch (FaultException e)
                {
                    Console.WriteLine("Fault: " + e.Message);
                    return 2;
                }
                new XmlSerializer(reply.GetType()).Serialize(Console.Out, reply);
                Console.WriteLine();
                factory.Close();
                return 0;
            });
        }

        // The form's data given as XML elements on the command line.
        private static FormData Data(string xml)
        {
            if (xml == null) return null;
            var doc = new XmlDocument();
            doc.LoadXml("<data>" + xml + "</data>");
            return new FormData { Any = doc.DocumentElement.ChildNodes.OfType<XmlElement>().ToArray() };
        }
    }

    /// <summary>
    /// The backend that the practice system hands FormSessionPortType in HisoService, for the example
    /// only: it keeps the last saved form in memory. FormSessionPortType hands getData and getFormView
    /// no session key, so both answer from the last saveContainer call. Public, as dynamic binds to it.
    /// </summary>
    public class FormsHostBackend
    {
        private saveContainerRequest1 _saved;

        // The dictionary version 006 sends the forms engine on the form's URL.
        public GetVersionResponseReturn GetVersion() => new GetVersionResponseReturn { dictionaryVersion = "1.0.0" };

        // The example host offers no delivery options.
        public GetDeliveryOptionsResponseReturn GetDeliveryOptions() => new GetDeliveryOptionsResponseReturn();

        public FormData GetData(FormData dataContainer) => _saved != null ? _saved.dataContainer : dataContainer;

        public string SaveDataContainer(saveContainerRequest1 request)
        {
            _saved = request;
            return "saved " + request.sessionKey;
        }

        public GetFormViewResponseReturn GetFormView(string formInstanceId) =>
            new GetFormViewResponseReturn { view = _saved?.view, viewType = _saved?.viewType };

        public bool ProcessAction(string actionId, XmlElement actionContainer) => !string.IsNullOrEmpty(actionId);
    }
}
