/*
 * Request shapes read from JSON: clsFolio carries a list of folios and an article code for
 * ValidaArticulo, and cFolio carries one folio for ConsultaNota.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WS_CheckOutPS
{
    internal class clsFolio
    {
        public clsFolio()
        { }
        /// <summary>
        /// Deserializes into a temporary instance and copies its properties; an empty string leaves
        /// them null.
        /// </summary>
        public clsFolio(string json)
        {
            if (json != "")
            {
                clsFolio c = JsonConvert.DeserializeObject<clsFolio>(json);
                Folios = c.Folios;
                Articulo = c.Articulo;
            }
        }

        public List<cFolio> Folios { get; set; }
        public string Articulo { get; set; }
    }

    internal class cFolio
    {
        public cFolio()
        { }
        public cFolio(string json)
        {
            if (json != "")
            {
                cFolio c = JsonConvert.DeserializeObject<cFolio>(json);
                Folio = c.Folio;
            }
        }
        public string Folio { get; set; }  
    }
}
