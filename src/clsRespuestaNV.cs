/*
 * Response of ConsultaNota: a code and a message wrapping one note header, which in turn holds the
 * note's item lines. Every header and line value is a string produced by ToString on a DataRow
 * field.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WS_CheckOutPS
{
    internal class clsRespuestaNV
    {
        public clsRespuestaNV()
        { }
        /// <summary>
        /// Deserializes into a temporary instance and copies its properties; an empty string leaves
        /// all of them null, Folios included.
        /// </summary>
        public clsRespuestaNV(string json)
        {
            if (json != "")
            {
                clsRespuestaNV c = JsonConvert.DeserializeObject<clsRespuestaNV>(json);
                Mensaje = c.Mensaje;
                Codigo = c.Codigo;
                Folios = c.Folios;
            }
        }

        public string Codigo { get; set; }
        public string Mensaje { get; set; }
        /// <summary>
        /// Holds one header, not a list.
        /// </summary>
        public clsNVEncabezado Folios { get; set; }
    }

    internal class clsNVEncabezado
    {
        public clsNVEncabezado()
        { }
        public clsNVEncabezado(string json)
        {
            if (json != "")
            {
                clsNVEncabezado c = JsonConvert.DeserializeObject<clsNVEncabezado>(json);
                Folio = c.Folio;
                Fecha = c.Fecha;
                Nota = c.Nota;
                CodigoUsuario = c.CodigoUsuario;
                Total = c.Total;
                Partidas = c.Partidas;
            }
        }

        public string Folio { get; set; }
        public string Fecha { get; set; }
        public string Nota { get; set; }
        /// <summary>
        /// Filled from COD_SUCU by ConsultaNota.
        /// </summary>
        public string CodigoUsuario { get; set; }
        public string Total { get; set; }
        /// <summary>
        /// One entry per article, unit and description from the grouped line query.
        /// </summary>
        public List<clsNVPartidas> Partidas { get; set; }
    }

    internal class clsNVPartidas
    {
        public clsNVPartidas()
        { }
        public clsNVPartidas(string json)
        {
            if (json != "")
            {
                clsNVPartidas c = JsonConvert.DeserializeObject<clsNVPartidas>(json);
                Cantidad = c.Cantidad;
                Codigo = c.Codigo;
                Descripcion = c.Descripcion;
                Unidad = c.Unidad;
            }
        }

        /// <summary>
        /// Net units, sold minus returned, formatted under the es-MX culture that ConsultaNota
        /// sets.
        /// </summary>
        public string Cantidad { get; set; }
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public string Unidad { get; set; }
    }
}
