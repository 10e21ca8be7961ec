/*
 * Opens the self-hosted service on its own port through clsServidor.Abre, calls Validar over SOAP
 * with the same basicHttpBinding, and checks for code 0, an empty message and the version from
 * appSettings.
 */
using System.Configuration;
using System.ServiceModel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WS_CheckOutPS.Tests
{
    public class clsPruebasValidar
    {
        [Fact]
        public void ValidarPorSoapDevuelveCodigoCeroYLaVersion()
        {
            const string direccion = "http://localhost:8091/Funciones.svc";
            ServiceHost host = clsServidor.Abre(direccion);
            try
            {
                IFunciones cliente = new ChannelFactory<IFunciones>(new BasicHttpBinding(), direccion).CreateChannel();
                JObject respuesta = JObject.Parse(cliente.Validar());

                Assert.Equal("0", (string)respuesta["Codigo"]);
                Assert.Equal("", (string)respuesta["Mensaje"]);
                Assert.Equal(ConfigurationManager.AppSettings["version"], (string)respuesta["version"]);
            }
            finally
            {
                // Closing in finally frees the port even when an assertion fails.
                host.Close();
            }
        }
    }
}
