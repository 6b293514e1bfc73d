using System.Data;

namespace CalvaLin
{
    //** P1: I (invoice) or P (purchase order); P2: its number
    class DataSetFilter : DataSet
    {
        public tblFilterDataTable tblFilter;
        public DataSetFilter() { Tables.Add(tblFilter = new tblFilterDataTable()); }
        public class tblFilterDataTable : DataTable
        {
            public tblFilterDataTable() : base("tblFilter")
            {
                Columns.Add("P1");
                Columns.Add("P2");
            }
            public int Count { get { return Rows.Count; } }
            public tblFilterRow this[int i] { get { return new tblFilterRow { P1 = Rows[i]["P1"], P2 = Rows[i]["P2"] }; } }
        }
        public class tblFilterRow { public object P1, P2; }
    }
}
