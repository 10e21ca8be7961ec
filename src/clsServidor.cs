using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;

namespace WS_CheckOutPS
{
    /// <summary>
    /// Self-host standing in for IIS, which these machines lack (and xsp4 dies at start under
    /// Mono): hosts Funciones with basicHttpBinding and serves its WSDL on HTTP GET.
    /// </summary>
    public class clsServidor
    {
        public const string direccion = "http://localhost:8080/Funciones.svc";

        public static ServiceHost Abre(string direccion)
        {
            ServiceHost host = new ServiceHost(typeof(Funciones), new Uri(direccion));
            host.AddServiceEndpoint(typeof(IFunciones), new BasicHttpBinding(), "");
            host.Description.Behaviors.Add(new ServiceMetadataBehavior { HttpGetEnabled = true });
            host.Open();
            return host;
        }

        static void Main()
        {
            Abre(direccion);
            Console.WriteLine("Servicio en " + direccion + " (WSDL: " + direccion + "?wsdl)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
