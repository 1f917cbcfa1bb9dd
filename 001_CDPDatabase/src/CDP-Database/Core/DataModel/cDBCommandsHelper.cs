using System;
using System.Data;
using System.Data.SqlServerCe;

using log4net;

namespace CDP_Database
{
    /// <summary>
    /// Generic helper class for Database Command Operations
    /// </summary>
    internal class cDBCommandsHelper
    {
        // Create a logger for use in this class
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Build generic simple SELECT query
        /// </summary> 
        public static DataTable commandSelect(
            SqlCeConnection conn,
            string[] fields,
            string dbObject,
            string sWhere)
        {

            SqlCeCommand dbCommand = new SqlCeCommand();
            SqlCeDataReader myDataReader = null;
            DataTable myDataTable = new DataTable();

            // Query
            string query = "SELECT ";

            // Check for fields
            if (fields.Length == 0)
            {

                // Show user the error                
                NorsaLia.cErrorHandling.fErrorMessage("There was an error constructing the query !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error constructing the query - No fields for select."); 

                return null;

            }

            // Check for table
            if (dbObject.Trim().Length == 0)
            {

                // Show user the error                
                NorsaLia.cErrorHandling.fErrorMessage("There was an error constructing the query !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error constructing the query - No database object specified."); 

                return null;

            }

            try
            {

                // Build field list
                for (int i = 0; i < fields.Length; i++)
                {

                    query += fields[i] + ", ";

                }

                // Remove any comma plus space at the end, add table in the end
                query = query.Remove(query.Length - 2) + " FROM " + dbObject;

                // Check for SELECT based on condition (WHERE)
                if (sWhere != null)
                {
                    if (sWhere.Trim().Length > 0)
                    {
                        query += " WHERE " + sWhere;
                    }
                }



                dbCommand.Connection = conn;
                dbCommand.CommandType = CommandType.Text;
                dbCommand.CommandText = query;

                conn.Open();

                myDataReader = dbCommand.ExecuteReader();

                // Fill DataTable output from reader
                myDataTable.Load(myDataReader);

            }
            catch (System.Exception ex)
            {

                // Show user the error                
                NorsaLia.cErrorHandling.fErrorMessage("There was an error selecting the data !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error selecting the data.", ex); 

                return null;

            }
            finally
            {

                dbCommand.Dispose();

                // Close open DB connection
                if (conn.State == ConnectionState.Open)
                    conn.Close();

            }

            // Return out DataTable with data selected
            return myDataTable;

        }

        /// <summary>
        /// Build generic simple SELECT query
        /// </summary> 
        public static DataTable commandSelect(
            SqlCeConnection conn,
            string sSelect)
        {

            SqlCeCommand dbCommand = new SqlCeCommand();
            SqlCeDataReader myDataReader = null;
            DataTable myDataTable = new DataTable();

            try
            {

                dbCommand.Connection = conn;
                dbCommand.CommandType = CommandType.Text;
                dbCommand.CommandText = sSelect;

                conn.Open();

                myDataReader = dbCommand.ExecuteReader();

                // Fill DataTable output from reader
                myDataTable.Load(myDataReader);

            }
            catch (System.Exception ex)
            {

                // Show user the error                
                NorsaLia.cErrorHandling.fErrorMessage("There was an error selecting the data !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error selecting the data.", ex); 

                return null;

            }
            finally
            {

                dbCommand.Dispose();

                // Close open DB connection
                if (conn.State == ConnectionState.Open)
                    conn.Close();

            }

            // Return out DataTable with data selected
            return myDataTable;

        }

        /// <summary>
        /// Build generic simple INSERT query
        /// </summary>
        public static bool commandInsert(
            SqlCeConnection conn,
            string[] fields,
            string[] values,
            string dbObject)
        {

            SqlCeCommand dbCommand = new SqlCeCommand();

            // Check for fields
            if (fields.Length == 0)
            {

                // Show user the error                
                NorsaLia.cErrorHandling.fErrorMessage("There was an error constructing the query !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error constructing the query - No fields for insert."); 

                return false;

            }

            // Check for values
            if (values.Length == 0)
            {

                // Show user the error                
                NorsaLia.cErrorHandling.fErrorMessage("There was an error constructing the query !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error constructing the query - No values for insert."); 

                return false;

            }

            // Check for table
            if (dbObject.Trim().Length == 0)
            {

                // Show user the error                
                NorsaLia.cErrorHandling.fErrorMessage("There was an error constructing the query !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error constructing the query - No database object specified."); 

                return false;

            }

            // Query
            string query = "INSERT INTO " + dbObject + " (";

            try
            {

                // Build inserts
                for (int i = 0; i < fields.Length; i++)
                {

                    query += "[" + fields[i] + "], ";

                }

                // Remove any comma plus space at the end, insert >Values< statement in the end
                query = query.Remove(query.Length - 2) + ") VALUES (";


                // Build inserts
                for (int i = 0; i < values.Length; i++)
                {

                    query += values[i] + ", ";

                }

                // Remove any comma plus space at the end, add closing bracket in the end
                query = query.Remove(query.Length - 2) + ")";



                dbCommand.Connection = conn;
                dbCommand.CommandType = CommandType.Text;
                dbCommand.CommandText = query;

                conn.Open();

                dbCommand.ExecuteNonQuery();

            }
            catch (System.Exception ex)
            {

                // Show user the error                
                NorsaLia.cErrorHandling.fErrorMessage("There was an error inserting the data !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error inserting the data.", ex); 

                return false;

            }
            finally
            {

                dbCommand.Dispose();

                // Close open DB connection
                if(conn.State == ConnectionState.Open)
                    conn.Close();

            }

            // Return true (the value "true" assumes that the database 
            // automatically returns an error if there was a problem inserting)
            return true;

        }

        /// <summary>
        /// Build generic simple UPDATE query
        /// </summary>
        public static bool commandUpdate(
            SqlCeConnection conn,
            string[] fields,
            string[] values,
            string dbObject,
            string sWhere)
        {

            SqlCeCommand dbCommand = new SqlCeCommand();

            // Check for fields
            if (fields.Length == 0)
            {

                // Show user the error                
                NorsaLia.cErrorHandling.fErrorMessage("There was an error constructing the query !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error constructing the query - No fields for update."); 

                return false;

            }

            // Check for values
            if (values.Length == 0)
            {

                // Show user the error                
                NorsaLia.cErrorHandling.fErrorMessage("There was an error constructing the query !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error constructing the query - No values for update."); 

                return false;

            }

            // Check for table
            if (dbObject.Trim().Length == 0)
            {

                // Show user the error                
                NorsaLia.cErrorHandling.fErrorMessage("There was an error constructing the query !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error constructing the query - No database object specified."); 

                return false;

            }

            // Make sure fields and values arrays match !
            if (fields.Length != values.Length)
            {

                // Show user the error                
                NorsaLia.cErrorHandling.fErrorMessage("There was an error constructing the query !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error constructing the query - Number of values does not match number of fields."); 

                return false;

            }


            // Query
            string query = "UPDATE " + dbObject + " SET ";

            try
            {

                // Build updates
                for (int i = 0; i < fields.Length; i++)
                {

                    query += "[" + fields[i] + "] = " + values[i] + ", ";

                }

                // Remove any comma plus space at the end
                query = query.Remove(query.Length - 2);

                // Check for update based on certain condition (WHERE)
                if (sWhere != null)
                {
                    if (sWhere.Trim().Length > 0)
                    {
                        query += " WHERE " + sWhere;
                    }
                }



                dbCommand.Connection = conn;
                dbCommand.CommandType = CommandType.Text;
                dbCommand.CommandText = query;

                conn.Open();

                // Perform the update
                dbCommand.ExecuteNonQuery();

            }
            catch (System.Exception ex)
            {

                // Show user the error                
                NorsaLia.cErrorHandling.fErrorMessage("There was an error updating data !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error updating data.", ex); 

                return false;

            }
            finally
            {

                dbCommand.Dispose();

                // Close open DB connection
                if (conn.State == ConnectionState.Open)
                    conn.Close();

            }

            // Return true (the value "true" assumes that the database 
            // automatically returns an error if there was a problem updating)
            return true;

        }

        /// <summary>
        /// TRUNCATE DB Table -- deletes all data from table
        /// </summary>
        public static bool commandDelete(
            SqlCeConnection conn,
            string sTable,
            string sIdentityColumn)
        {

            SqlCeCommand dbCommand = new SqlCeCommand();
            bool bTruncate = false;

            try
            {

                // Check for table
                if (sTable.Trim().Length == 0)
                {

                    // Show user the error                
                    NorsaLia.cErrorHandling.fErrorMessage("There was an error deleting data from table !");

                    // Log Error
                    if (log.IsErrorEnabled)
                        log.Error("Error deleting data from table - No table object specified."); 

                    return false;

                }

                // SQL Query
                string query = "DELETE FROM [" + sTable + "]";



                dbCommand.Connection = conn;
                dbCommand.CommandType = CommandType.Text;
                dbCommand.CommandText = query;

                conn.Open();

                // Run command before resetting identity
                dbCommand.ExecuteNonQuery();

                // Check if table has identity column
                if (sIdentityColumn.Trim().Length != 0)
                {

                    // SQL Query for identity
                    // This will reset the Identity column back to 1
                    string queryIdentity =
                      "ALTER TABLE [" + sTable + "] " +
                      "ALTER COLUMN [" + sIdentityColumn + "] IDENTITY (1,1)";

                    // Command for identity
                    dbCommand.CommandText = queryIdentity;

                    // Run command for identity
                    dbCommand.ExecuteNonQuery();

                }


                // Set flag to true
                bTruncate = true;

            }
            catch (System.Exception ex)
            {

                // Show user the error                
                NorsaLia.cErrorHandling.fErrorMessage("There was an error deleting data from table " + sTable + " !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error deleting data from table " + sTable, ex); 

                // Set flag to false
                bTruncate = false;
            }
            finally
            {

                dbCommand.Dispose();

                // Close open DB connection
                if (conn.State == ConnectionState.Open)
                    conn.Close();

            }

            return bTruncate;

        }

    }

}
