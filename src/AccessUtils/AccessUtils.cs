/*
 * Builds empty DataTable schemas for user records, their biometric templates and access-log
 * entries. Each method returns a new table with named, typed columns and no rows, so callers fill
 * and own it. The user table nests whole tables in its Fingers, Faces and Palms cells, and its
 * Fingers and Faces columns share their names with the tables GenerateFingerTable and
 * GenerateFacesTable create.
 */
using System;
using System.Data;

namespace AccessUtils
{
    public static class AccessUtils
    {
        /// <summary>
        /// EnrollNumber and CardNumber are strings here, while Privilege and HasPassword are int
        /// and Enabled and HasAccess are bool, so rows must supply values of those kinds.
        /// </summary>
        public static DataTable GenerateUserInformationTable()
        {
            DataTable table = new DataTable("UserInformation");
            table.Columns.Add("EnrollNumber", typeof(string));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Password", typeof(string));
            table.Columns.Add("Privilege", typeof(int));
            table.Columns.Add("Enabled", typeof(bool));
            table.Columns.Add("CardNumber", typeof(string));
            // Each cell in this column holds a complete DataTable, so one user row carries its own
            // nested table of finger templates.
            table.Columns.Add("Fingers", typeof(DataTable));
            table.Columns.Add("HasAccess", typeof(bool));
            table.Columns.Add("HasPassword", typeof(int));
            table.Columns.Add("Faces", typeof(DataTable));
            table.Columns.Add("Palms", typeof(DataTable));
            return table;
        }

        /// <summary>
        /// A finger template can be held both as text in template and as raw bytes in
        /// templateBytes. The table does not keep these two columns in step.
        /// </summary>
        public static DataTable GenerateFingerTable()
        {
            DataTable table = new DataTable("Fingers");
            table.Columns.Add("index", typeof(int));
            table.Columns.Add("template", typeof(string));
            table.Columns.Add("templateLength", typeof(int));
            table.Columns.Add("templateBytes", typeof(byte[]));
            return table;
        }

        public static DataTable GenerateFacesTable()
        {
            DataTable table = new DataTable("Faces");
            table.Columns.Add("index", typeof(int));
            table.Columns.Add("template", typeof(string));
            table.Columns.Add("imageLen", typeof(int));
            table.Columns.Add("imageData", typeof(byte[]));
            table.Columns.Add("numOfTemplate", typeof(int));
            table.Columns.Add("flag", typeof(int));
            table.Columns.Add("templateBytes", typeof(byte[]));
            return table;
        }

        /// <summary>
        /// There is one row per log entry. DateTime is a typed column, so device timestamps must be
        /// turned into DateTime values before rows are added.
        /// </summary>
        public static DataTable GenerateGeneralLogTable()
        {
            DataTable table = new DataTable("GeneralLog");
            table.Columns.Add("EnrollNumber", typeof(string));
            table.Columns.Add("VerifyMode", typeof(int));
            table.Columns.Add("InOutMode", typeof(int));
            table.Columns.Add("WorkCode", typeof(int));
            table.Columns.Add("DateTime", typeof(DateTime));
            table.Columns.Add("CardNumber", typeof(string));
            table.Columns.Add("DoorNumber", typeof(int));
            return table;
        }
    }
}
