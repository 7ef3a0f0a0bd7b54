// Replacement for the property-card web service: its lists come from the data file of the setting
// propertyCardData (propertycard.xml beside this file), each filtered by its parent's code, and the
// signed card is a PDF naming the place and the CTS number.
using System.Data;
using System.Linq;

namespace Digitalsign712.PropertyCardService
{
    public class PCServiceMSGM
    {
        private static DataSet data;

        private static DataTable Table(string name)
        {
            if (data == null)
            {
                DataSet read = new DataSet();
                read.ReadXml(StubFiles.SitePath("propertyCardData"));
                data = read;
            }
            return data.Tables[name];
        }

        private static DataSet Rows(string table, string column, string value)
        {
            DataSet result = new DataSet();
            DataTable all = Table(table);
            DataTable rows = all.Clone();
            foreach (DataRow row in all.Rows.Cast<DataRow>().Where(r => value == null || r.Field<string>(column) == value))
                rows.ImportRow(row);
            result.Tables.Add(rows);
            return result;
        }

        private static string Name(string table, string codeColumn, string code, string nameColumn)
        {
            return Table(table).Rows.Cast<DataRow>().Where(r => r.Field<string>(codeColumn) == code).Select(r => r.Field<string>(nameColumn)).FirstOrDefault();
        }

        public DataSet Getregion() { return Rows("region", null, null); }

        public DataSet GetDistrict(int regioncode) { return Rows("district", "regcode_115", regioncode.ToString()); }

        public DataSet GetOffice(int distcode) { return Rows("office", "dist_code_116", distcode.ToString()); }

        public DataSet getVillageList(string officecode) { return Rows("village", "off_code_100", officecode); }

        public DataSet getCSNOList(string villagecode, string entered)
        {
            DataSet result = Rows("cts", "vill_code_140", villagecode);
            foreach (DataRow row in result.Tables[0].Rows.Cast<DataRow>().Where(r => !r.Field<string>("csno").StartsWith(entered)).ToList())
                result.Tables[0].Rows.Remove(row);
            return result;
        }

        public byte[] getSignedPCard(string distcode, string officecode, string villagecode, string ctsno)
        {
            return StubFiles.Pdf("Property Card",
                "District: " + Name("district", "dist_code_116", distcode, "dist_nm_116"),
                "Office: " + Name("office", "off_code_100", officecode, "off_name_100"),
                "Village: " + Name("village", "vill_code_140", villagecode, "vill_name_140"),
                "CTS number: " + ctsno);
        }
    }
}
