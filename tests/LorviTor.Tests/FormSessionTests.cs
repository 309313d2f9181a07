/*
 * Hosts FormSessionPortType over WCF on a loopback port and calls it through a client channel. The
 * tests check that each form session call reaches the backend object and that the backend's
 * answers come back. RecordingBackend is that backend: it returns fixed values and keeps the
 * arguments of the last save, form view and action calls. The constructor gives each test a new
 * host and client, and Dispose shuts them down.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Xml;
using LorviTor;
using Xunit;

namespace LorviTor.Tests
{
    // What the hosting program hands FormSessionPortType: it keeps what each call hands it.
    public class RecordingBackend
    {
        /// <summary>
        /// Filled by SaveDataContainer. GetData returns its dataContainer, so GetData needs an
        /// earlier save in the same test.
        /// </summary>
        public saveContainerRequest1 Saved;
        public string FormInstanceId, ActionId;
        public XmlElement ActionContainer;

        public GetVersionResponseReturn GetVersion() => new GetVersionResponseReturn { dictionaryVersion = "1.0.0" };
        public GetDeliveryOptionsResponseReturn GetDeliveryOptions() =>
            new GetDeliveryOptionsResponseReturn { Any = new[] { FormSessionTests.Element("<print/>") } };
        /// <summary>
        /// The incoming container is ignored, and the answer is whatever was last saved.
        /// </summary>
        public FormData GetData(FormData dataContainer) => Saved.dataContainer;
        public string SaveDataContainer(saveContainerRequest1 request) { Saved = request; return "saved"; }
        public GetFormViewResponseReturn GetFormView(string formInstanceId)
        {
            FormInstanceId = formInstanceId;
            return new GetFormViewResponseReturn { view = "<p>form</p>", viewType = "xhtml" };
        }
        public bool ProcessAction(string actionId, XmlElement actionContainer)
        {
            ActionId = actionId;
            ActionContainer = actionContainer;
            return true;
        }
    }

    public class FormSessionTests : IDisposable
    {
        private readonly RecordingBackend _backend = new RecordingBackend();
        private readonly FormSessionPortType _service = new FormSessionPortType();
        private readonly ServiceHost _host;
        private readonly ChannelFactory<IFormSessionPortType> _factory;
        private readonly IFormSessionPortType _forms;
        private readonly string _address;

        public FormSessionTests()
        {
            _service.HisoService = _backend;
            // Port 0 makes the system choose a free port. The listener is stopped at once so the
            // service host can bind that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            _address = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/LorviTors";
            free.Stop();
            // The host gets the one service instance whose HisoService points at the backend, so
            // calls in a test reach the same objects the test inspects.
            _host = new ServiceHost(_service, new Uri(_address));
            _host.AddServiceEndpoint(typeof(IFormSessionPortType), new BasicHttpBinding(), "");
            _host.Open();
            // The client uses the same binding and address as the endpoint. The endpoint's empty
            // relative address means it is served at the base address.
            _factory = new ChannelFactory<IFormSessionPortType>(new BasicHttpBinding(), _address);
            _forms = _factory.CreateChannel();
        }

        public void Dispose()
        {
            // The client factory is aborted rather than closed, and then the host is closed.
            _factory.Abort();
            _host.Close();
        }

        internal static XmlElement Element(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void HandshakeGivesTheVersionAndDeliveryOptions()
        {
            Assert.Equal("1.0.0", _forms.getVersion(new getVersionRequest1("s1")).@return.dictionaryVersion);
            Assert.Equal("print", _forms.getDeliveryOptions(new getDeliveryOptionsRequest1("s1")).@return.Any[0].LocalName);
        }

        [Fact]
        public void SavedContainerComesBackFromGetData()
        {
            var data = new FormData { Any = new[] { Element("<nhi>ZZZ0016</nhi>") } };
            // The backend receives the request object itself, so its resume path, signature and
            // both flags can be checked directly.
            var saved = _forms.saveContainer(new saveContainerRequest1("s1", "/resume/1", data, "<p/>", "xhtml", "sig", true, true)).@return;
            Assert.Equal("saved", saved.response);
            Assert.Equal("/resume/1", _backend.Saved.resumePath);
            Assert.Equal("sig", _backend.Saved.viewSignature);
            Assert.True(_backend.Saved.completed && _backend.Saved.continueSession);

            // An empty FormData goes out. The container that comes back is the one saved above,
            // holding the nhi element.
            var got = _forms.getData(new getDataRequest1("s1", new FormData())).@return.dataContainer;
            Assert.Equal("nhi", got.Any[0].LocalName);
            Assert.Equal("ZZZ0016", got.Any[0].InnerText);
        }

        [Fact]
        public void FormViewIsAskedForByFormInstanceId()
        {
            var view = _forms.getFormView(new getFormViewRequest1("s1", "form-7")).@return;
            Assert.Equal("form-7", _backend.FormInstanceId);
            Assert.Equal("<p>form</p>", view.view);
            Assert.Equal("xhtml", view.viewType);
        }

        [Fact]
        public void ActionIsHandedOnAndReportedProcessed()
        {
            Assert.True(_forms.processAction(new processActionRequest1("s1", "submit", Element("<action id=\"2\"/>"))).@return.processed);
            Assert.Equal("submit", _backend.ActionId);
            Assert.Equal("2", _backend.ActionContainer.GetAttribute("id"));
        }

        [Fact]
        public void CallWithNoBackendFaults()
        {
            // With no backend set, the service answers the call with a fault.
            _service.HisoService = null;
            Assert.ThrowsAny<FaultException>(() => _forms.getVersion(new getVersionRequest1("s1")));
        }

        [Fact]
        public void WireNamesAreThoseOfTheFormSessionContract()
        {
            const string ns = "http://www.hiso.govt.nz/10014.2/1.0/formsession";
            // A hand-written SOAP 1.1 request checks the names on the wire rather than through the
            // typed client. The SOAPAction and the body's element namespace are those of the form
            // session contract.
            var client = new WebClient();
            client.Headers["Content-Type"] = "text/xml; charset=utf-8";
            client.Headers["SOAPAction"] = "\"" + ns + "/getVersion\"";
            var reply = client.UploadString(_address,
                "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                "<getVersion xmlns=\"" + ns + "\"><sessionKey>s1</sessionKey></getVersion></s:Body></s:Envelope>");

            var doc = new XmlDocument();
            doc.LoadXml(reply);
            var names = new XmlNamespaceManager(doc.NameTable);
            names.AddNamespace("f", ns);
            // With the null-conditional, a missing response element fails the assertion with null
            // instead of throwing.
            Assert.Equal("1.0.0", doc.SelectSingleNode("//f:getVersionResponse/f:return/f:dictionaryVersion", names)?.InnerText);
        }
    }
}
