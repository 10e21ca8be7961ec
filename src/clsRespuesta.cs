/*
 * Response of ValidaArticulo, serialized as JSON with Codigo, Mensaje and the net quantity in
 * cantidad.
 */
using Newtonsoft.Json;

namespace WS_CheckOutPS
{
    internal class clsRespuesta
    {
        public clsRespuesta()
        { }
        /// <summary>
        /// Copies Mensaje and Codigo only; cantidad keeps its default of 0.
        /// </summary>
        public clsRespuesta(string json)
        {
            if (json != "")
            {
                clsRespuesta c = JsonConvert.DeserializeObject<clsRespuesta>(json);
                Mensaje = c.Mensaje;
                Codigo = c.Codigo;
            }
        }

        public string Codigo { get; set; }
        public string Mensaje { get; set; }
        public decimal cantidad { get; set; }
    }
}
