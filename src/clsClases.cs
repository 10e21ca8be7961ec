/*
 * Empty class whose only member is a parameterless constructor.
 */
using MySql.Data.MySqlClient;

namespace WS_CheckOutPS
{
    public class clsClases
    {
        public clsClases()
        {
        }
    }
}
