/*
 * Response of Validar, serialized as JSON with Codigo, Mensaje and the version string read from
 * app settings.
 */
using Newtonsoft.Json;

namespace WS_CheckOutPS
{
    internal class clsRespuestaValida
    {
        public clsRespuestaValida()
        { }
        /// <summary>
        /// Copies all three properties from the parsed JSON; an empty string leaves them null.
        /// </summary>
        public clsRespuestaValida(string json)
        {
            if (json != "")
            {
                clsRespuestaValida c = JsonConvert.DeserializeObject<clsRespuestaValida>(json);
                Mensaje = c.Mensaje;
                Codigo = c.Codigo;
                version = c.version;
            }
        }

        public string Codigo { get; set; }
        public string Mensaje { get; set; }
        public string version { get; set; }
    }
}
