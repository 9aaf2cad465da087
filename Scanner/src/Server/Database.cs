/*
 * Keeps the scanner's local SQL Server Compact database in step with the in-memory scanner model.
 * It rebuilds the file from a creation script or from a server DataSet, reloads panels, outlets,
 * patch cords and the other objects from it, records each later change as a small SQL statement,
 * and upgrades older schemas step by step. One Database object holds one SqlCeConnection, which is
 * opened on demand and closed after each statement, unless an explicit transaction from
 * BeginTransaction keeps it open until Commit or Rollback. Most writers build their SQL in the
 * shared _sql builder and pass it to ExecuteNonQueryTransaction, which wraps that single statement
 * in its own transaction and refuses to run while another transaction is open. Readers get an open
 * SqlCeDataReader from ExecuteQuery and release it with CloseReader, which also closes the
 * connection.
 */
using System;
using System.Data.SqlServerCe;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Threading;
using Scanner.Console;
using Scanner.Util;
using Scanner.Hardware;
using System.IO;
using Scanner.WebService;
using System.Xml.Serialization;


namespace Scanner.Server
{
    /// <summary>
    /// One instance owns one connection together with the shared fields below. Apart from the
    /// IsDBUpdating flag nothing here takes a lock, so callers that use the same instance share
    /// _sql, _rowsEffected and _transaction, and each call overwrites what the previous one left in
    /// them.
    /// </summary>
    public class Database
    {
        public static readonly String NULL = "NULL";

        /// <summary>
        /// These names do two jobs in ResetScannerFromServer. InsertDataToTableInDB uses them as
        /// case labels matched against DataTable.TableName, and the fix-up loops use them as
        /// DataSet keys. TableDirect commands also open the local table by that same name, so every
        /// server table must carry exactly the local table's name.
        /// </summary>
        private const string SCANNER_PORT_TABLE = "scanner_port";
        private const string OUTLET_TABLE = "outlet";
        private const string PORT_CONNECTOR_TABLE = "port_connector";
        private const string PC_TABLE = "patchcord";
        private const string PC_WO_TABLE = "patchcord_workorder";
        private const string SCANNER_PORT_SCAN_TABLE = "scanner_port_scan";
        private const string PC_PORT_TABLE = "patchcord_port";
        private const string PANEL_PORT_LED_TABLE = "panel_port_led";

        /// <summary>
        /// Scratch builder shared by nearly every writer. Each writer replaces it with a new
        /// StringBuilder before use, so its text only means something until the next call on this
        /// instance.
        /// </summary>
        private StringBuilder _sql;
        /// <summary>
        /// Connect creates this connection but does not open it; OpenConnection opens it on demand.
        /// ExecuteNonQuery, ExecuteNonQueryTransaction, Commit, Rollback and CloseReader close it
        /// again when they are done, so between calls it is normally closed.
        /// </summary>
        private SqlCeConnection _conn;
        private string _connectionString;

        /// <summary>
        /// Receives the affected-row count of many writers, several of which compare it with 1 to
        /// confirm that exactly one row was touched. Its value always belongs to the last statement
        /// any method ran on this instance.
        /// </summary>
        private int _rowsEffected;
        /// <summary>
        /// The single explicit transaction of this instance. While it is set, BeginTransaction and
        /// ExecuteNonQueryTransaction both return false without starting anything, and
        /// ExecuteNonQuery leaves the connection open. Commit and Rollback clear it again.
        /// </summary>
        private SqlCeTransaction _transaction;
        private object _isDBUpdatingLock = new object();
        /// <summary>
        /// Only changeUpdatingDBState writes this field and only IsDBUpdating reads it, both under
        /// _isDBUpdatingLock, so other threads see a consistent value while a bulk operation is
        /// running.
        /// </summary>
        private bool _isDBUpdating;
        /// <summary>
        /// Other threads can poll this to learn whether a bulk database operation such as a reset,
        /// panel move or schema conversion is running at the moment.
        /// </summary>
        public bool IsDBUpdating
        {
            get
            {
                lock (_isDBUpdatingLock) return _isDBUpdating;
            }
        }

        /// <summary>
        /// The event is set outside the lock on every call with false, so each finished operation
        /// signals it once. Nested operations signal it too: CreateNew clears the flag in its
        /// finally while ResetScannerFromServer still has work left.
        /// </summary>
        private void changeUpdatingDBState(bool isDBUpdating)
        {
            lock (_isDBUpdatingLock)
            {
                _isDBUpdating = isDBUpdating;
            }
            if (!isDBUpdating) StartupManager.DBUpdateFinishedEvent.Set();
        }

        [MTAThread()]
        public static void test()
        {
            // Only builds an instance. The constructor's Connect creates the connection object but
            // opens nothing, so no query runs here.
            Database db = new Database();
        }

        /// <summary>
        /// Connect reads the data source from configuration and creates the SqlCeConnection without
        /// opening it. If the configuration key is missing, Connect logs the problem and _conn
        /// stays null.
        /// </summary>
        public Database()
        {
            this.Connect();
        }
        
        //This should be called
        public bool ResetScannerFromServer(DataSet dataSet)
        {
            // Rebuilds the local database from a server DataSet in three stages. CreateNew first
            // re-creates the file and schema. Every table is then bulk-inserted inside one
            // transaction. After the commit, panel-specific fix-ups run as separate
            // single-statement transactions. A null DataSet returns false before the file is
            // touched.
            if (dataSet == null)
            {
                return false;
            }

            try
            {
                // CreateNew deletes and re-creates the file from the creation script, so nothing
                // stored locally survives past this point. It also clears the updating flag in its
                // own finally, which is why the flag is raised again on the next line.
                if (!this.CreateNew())
                {
                    return false;
                }

                changeUpdatingDBState(true);

                // CreateNew leaves the connection closed after its commit. Connect therefore
                // builds a new connection object, and BeginTransaction opens it and starts the one
                // transaction that all table inserts below share.
                if (!this.Connect() || !this.BeginTransaction())
                {
                    return false;
                }

                // Tables are inserted in DataSet order. A table whose name is not one of the
                // handled tables makes InsertDataToTableInDB return false, and that rolls back
                // every table inserted so far.
                foreach (DataTable table in dataSet.Tables)
                {
                    using (SqlCeCommand command = new SqlCeCommand())
                    {
                        command.Connection = this._conn;
                        command.CommandText = table.TableName;
                        // TableDirect with the table name opens the local base table itself as an
                        // updatable, scrollable result set. Rows then go in through
                        // SqlCeResultSet.Insert without any INSERT text being built.
                        command.CommandType = CommandType.TableDirect;
                        using (SqlCeResultSet rs = command.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable))
                        {
                            if (!this.InsertDataToTableInDB(table, rs))
                            {
                                Log.Instance.WriteLine("Error resetting DB from server. Error in table " + table.TableName, Log.Severity.Error);
                                this.Rollback();
                                return false;
                            }
                        }
                    }
                }
                // The commit must come before the fix-ups. They all write through
                // ExecuteNonQueryTransaction, which returns false without running anything while
                // _transaction is still set.
                this.Commit();
                
                //need to change some things in the udpated db
                //1)the is_attached of the panel should be 0
                //2)if panel is OR,BOTH - update the outlet table, add outlets to the table
                //3)if panel is CC\sCC - update the outlet table
                //4)if the is port isnt connected(scanner port or panel port) then set the patchcord to is_connected false.
                
                foreach (DataRow row in dataSet.Tables[SCANNER_PORT_TABLE].Rows)
                {
                    // The outlet, patchcord_port and port_connector fix-ups apply only to panels
                    // the server lists as not attached. Attached panels go straight to the version
                    // check further down.
                    if (Convert.ToByte(row["is_attached"]) == 0)
                    {
                        ConnectType connectType = (ConnectType)Convert.ToInt32(row["connect_type"]);
                        ScannerPortType type = (ScannerPortType)Convert.ToInt32(row["type"]);
                        byte scannerPortNum = Convert.ToByte(row["scanner_port_num"]);
                        byte panelNumOfPorts = Convert.ToByte(row["panel_num_of_ports"]);
                        if (Panel.SupportsOutletScan(Convert.ToInt32(row["hardware"]), (PanelHWType)Convert.ToInt32(row["hw_type"]), type.ToString(), scannerPortNum))
                        {
                            // Starts with every port number from 0 to panelNumOfPorts-1 and drops
                            // each port the server sent an outlet row for; the ports left over get
                            // new outlet rows. Example: a 24-port panel with outlet rows for ports
                            // 0 to 21 leaves ports 22 and 23, which are added as Open and
                            // disabled.
                            List<byte> panelPortsWithoutOutletData = new List<byte>();
                            for (byte panelPortNum = 0; panelPortNum < panelNumOfPorts; panelPortNum++)
                            {
                                panelPortsWithoutOutletData.Add(panelPortNum);
                                if (connectType == ConnectType.CrossConnect)
                                {
                                    // For cross-connect panels this same pass also adds one
                                    // patchcord_port row per port. A failed insert is not checked.
                                    this.AddPatchcordPort(type, scannerPortNum, panelPortNum);
                                }
                            }

                            //check dataset for all outlet rows that belong to this panel
                            List<DataRow> outletPortsToRemove = new List<DataRow>();
                            foreach (DataRow outletRow in dataSet.Tables[OUTLET_TABLE].Rows)
                            {
                                // An outlet row matches on both the port type and the scanner port
                                // number, so rows of the other type at the same number are kept.
                                if (Convert.ToByte(outletRow["type"]) == (byte)type && Convert.ToByte(outletRow["scanner_port_num"]) == scannerPortNum)
                                {
                                    panelPortsWithoutOutletData.Remove(Convert.ToByte(outletRow["panel_port_num"]));
                                    outletPortsToRemove.Add(outletRow);
                                }
                            }

                            //remove outlets from the previous panel, they shouldn't be updated.
                            foreach (DataRow outletToRemove in outletPortsToRemove)
                            {
                                // The rows are removed here, after the loop above, rather than
                                // inside it, because changing Rows during its own foreach would
                                // invalidate the enumerator. Only the in-memory DataSet changes
                                // here.
                                dataSet.Tables[OUTLET_TABLE].Rows.Remove(outletToRemove);
                            }

                            //for the ports that don't have outlet data add them to the OUTLET table
                            //set them as open and disabled
                            foreach (byte panelPortNumWithoutOutletData in panelPortsWithoutOutletData)
                            {
                                this.AddOutlet(type, scannerPortNum, panelPortNumWithoutOutletData, OutletStatus.Open, false);
                            }

                            //clear the patchcorrds for this CC panel - can't trust the DB anymore
                            if (connectType == ConnectType.CrossConnect && type == ScannerPortType.CC)
                            {
                                // For each port of a cross-connect CC panel, the first connected
                                // patch cord that ends at that port is handled: its outlet is
                                // disabled, the cord row is deleted from the database and the row
                                // is dropped from the DataSet. The break after Rows.Remove is
                                // needed because changing the collection invalidates the foreach
                                // enumerator, so at most one cord per port is handled.
                                for (byte panelPortNum = 0; panelPortNum < panelNumOfPorts; panelPortNum++)
                                {
                                    foreach (DataRow patchcordRow in dataSet.Tables[PC_TABLE].Rows)
                                    {
                                        // A cord matches on its CC-side scanner port and panel
                                        // port together with is_connected equal to 1. Cords the
                                        // server lists as disconnected are left as they are.
                                        if (Convert.ToByte(patchcordRow["scanner_cc_port_num"]) == scannerPortNum && Convert.ToByte(patchcordRow["panel_cc_port_num"]) == panelPortNum && Convert.ToByte(patchcordRow["is_connected"]) == 1)
                                        {
                                            //we need to disable all outlets to
                                            this.SaveOutlet(ScannerPortType.CC, Convert.ToByte(row["scanner_port_num"]), panelPortNum, false);
                                            //remove patchcord, shouldn't send events to controller client
                                            this.RemovePatchcord(Convert.ToByte(patchcordRow["scanner_pp_port_num"]), Convert.ToByte(patchcordRow["panel_pp_port_num"]), scannerPortNum, panelPortNum);
                                            dataSet.Tables[PC_TABLE].Rows.Remove(patchcordRow);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (Panel.SupportsPortUseScan(Convert.ToInt32(row["hardware"]), (PanelHWType)Convert.ToInt32(row["hw_type"]), type.ToString(), scannerPortNum))
                        {
                            // For panels that support port-use scanning, this removes from the
                            // DataSet at most one port_connector row per port, matched on type,
                            // scanner port and panel port. The break after Remove stops the
                            // enumeration before it could continue over the changed collection.
                            for (byte panelPortNum = 0; panelPortNum < panelNumOfPorts; panelPortNum++)
                            {
                                foreach (DataRow portConnectorRow in dataSet.Tables[PORT_CONNECTOR_TABLE].Rows)
                                {
                                    if (Convert.ToByte(portConnectorRow["type"]) == (byte)type && Convert.ToByte(portConnectorRow["scanner_port_num"]) == scannerPortNum && Convert.ToByte(portConnectorRow["panel_port_num"]) == panelPortNum)
                                    {
                                        //delete this row so it won't be inserted later
                                        dataSet.Tables[PORT_CONNECTOR_TABLE].Rows.Remove(portConnectorRow);     
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // A panel matches when either its hardware or its firmware value equals 0x29 (H29).
                    // SavePanel then overwrites the stored versions, types and port count with the
                    // fixed values passed here.
                    if (Convert.ToInt32(row["hardware"]) == 0x29 || Convert.ToInt32(row["firmware"]) == 0x29)
                    {
                        this.SavePanel(Convert.ToByte(row["type"]), Convert.ToByte(row["scanner_port_num"]), Convert.ToInt32(row["panel_id"]), Convert.ToByte(row["is_connected"]) == 0 ? false : true,
                            64, 64, 0, 8, 24);
                    }
                }
                // Runs once, after the loop, as a single UPDATE over scanner_port. It sets
                // p2p_scan=1 on enabled type-1 rows whose hardware bits 4 to 7 equal 0100; for
                // example, hardware 0x45 gives 0x45 & 240 = 64. Its result is not checked.
                this.AddP2PScanToOld();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error resetting DB from server. Error: " + e.Message, Log.Severity.Error);
                // A table the local DB lacks fails in ExecuteResultSet; what was inserted is undone.
                this.Rollback();
                return false;
            }
            finally
            {
                // Runs on every way out of the method, the early returns included. This clears the
                // flag raised after CreateNew and signals DBUpdateFinishedEvent.
                changeUpdatingDBState(false);
            }
            return true;


        }

        /// <summary>
        /// Copies every row of one server DataTable into the result set opened on the local table
        /// of the same name, mapping columns by position. One record from CreateRecord is refilled
        /// and inserted for each row. Flag columns arrive as strings: they store 1 only for exactly
        /// "1", and any other text stores 0. A value that is not a string makes the cast throw, and
        /// the whole table then fails with false.
        /// </summary>
        private bool InsertDataToTableInDB(DataTable table /*from server*/, SqlCeResultSet rs /*to scanner*/)
        {
            try
            {
                SqlCeUpdatableRecord rec = rs.CreateRecord();
                int fieldOrdinal = 0;
                String tableName = table.TableName;
                switch(tableName)
                {
                    case (OUTLET_TABLE):
                        foreach (DataRow row in table.Rows)
                        {
                            fieldOrdinal = 0; //type
                            // The type column is a bit: "1" stores 1 and anything else stores 0.
                            // The loaders read it back with GetBoolean and turn it into a
                            // ScannerPortType again.
                            rec.SetValue(fieldOrdinal, ((string)row[fieldOrdinal] == "1") ? 1 : 0);
                            fieldOrdinal++; //scanner_port_num
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            fieldOrdinal++; //panel_port_num
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            fieldOrdinal++; //outlet_status
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            fieldOrdinal++; //is_enabled
                            rec.SetValue(fieldOrdinal, ((string)row[fieldOrdinal] == "1") ? 1 : 0);
                            fieldOrdinal++; //poe
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            
                            rs.Insert(rec);
                        }
                        break;

                    case (SCANNER_PORT_TABLE):
                        foreach (DataRow row in table.Rows)
                        {
                            fieldOrdinal = 0; //type
                            rec.SetValue(fieldOrdinal, ((string)row[fieldOrdinal] == "1") ? 1 : 0);
                            fieldOrdinal++; //scanner_port_num
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            fieldOrdinal++; //panel_id
                            rec.SetValue(fieldOrdinal, Convert.ToInt32(row[fieldOrdinal]));
                            fieldOrdinal++; //is_enabled
                            rec.SetValue(fieldOrdinal, ((string)row[fieldOrdinal] == "1") ? 1 : 0);
                            fieldOrdinal++; //is_attached
                            rec.SetValue(fieldOrdinal, ((string)row[fieldOrdinal] == "1") ? 1 : 0);
                            fieldOrdinal++; //is_connected
                            rec.SetValue(fieldOrdinal, ((string)row[fieldOrdinal] == "1") ? 1 : 0);
                            fieldOrdinal++; //connect_type
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            fieldOrdinal++; //hardware
                            rec.SetValue(fieldOrdinal, Convert.ToInt32(row[fieldOrdinal]));
                            fieldOrdinal++; //firmware
                            rec.SetValue(fieldOrdinal, Convert.ToInt32(row[fieldOrdinal]));
                            fieldOrdinal++; //false_scan
                            // false_scan has no source value and is always written as 0. From here
                            // on the record runs one position ahead of the server row: record
                            // ordinal 10 (hw_type) takes row[9], ordinal 11 takes row[10], and
                            // ordinal 12 takes row[11].
                            rec.SetValue(fieldOrdinal, 0);
                            fieldOrdinal++; //hw_type
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal - 1])); // from the same hw
                            fieldOrdinal++; //box_type
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal - 1])); // from the same hw
                            fieldOrdinal++; //panel_num_of_ports
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal - 1])); // from the same hw
                            fieldOrdinal++; //is_LCD_supported
                            // is_LCD_supported is written as 0 whatever the server sent, which is
                            // the same value AddPanel inserts.
                            rec.SetValue(fieldOrdinal, 0);

                            rs.Insert(rec);
                        }
                        break;
                    case (PORT_CONNECTOR_TABLE):
                        foreach (DataRow row in table.Rows)
                        {
                            fieldOrdinal = 0; //type
                            rec.SetValue(fieldOrdinal, ((string)row[fieldOrdinal] == "1") ? 1 : 0);
                            fieldOrdinal++; //scanner_port_num
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            fieldOrdinal++; //panel_port_num
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            fieldOrdinal++; //is_enabled
                            rec.SetValue(fieldOrdinal, ((string)row[fieldOrdinal] == "1") ? 1 : 0);
                            fieldOrdinal++; // is_connected
                            rec.SetValue(fieldOrdinal, ((string)row[fieldOrdinal] == "1") ? 1 : 0);

                            rs.Insert(rec);
                        }
                        break;
                    case (PC_TABLE):
                        foreach (DataRow row in table.Rows)
                        {
                            fieldOrdinal = 0; //scanner_pp_port_num
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            fieldOrdinal++; //panel_pp_port_num
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            fieldOrdinal++; //scanner_cc_port_num
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            fieldOrdinal++; //panel_cc_port_num
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            fieldOrdinal++; //is_connected
                            rec.SetValue(fieldOrdinal, ((string)row[fieldOrdinal] == "1") ? 1 : 0);
                            fieldOrdinal++; //is_designed
                            rec.SetValue(fieldOrdinal, ((string)row[fieldOrdinal] == "1") ? 1 : 0);
                            rs.Insert(rec);
                        }
                        break;
                    // This column order is the order LoadWorkOrderFromLastSavedState reads by
                    // position with SELECT *, ending with workorderid and then is_full_disconnect.
                    // It also matches the insert list of addPatchCordWorkOrder.
                    case (PC_WO_TABLE):
                        foreach (DataRow row in table.Rows)
                        {
                            fieldOrdinal = 0; //scanner_pp_port_num
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            fieldOrdinal++; //panel_pp_port_num
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            fieldOrdinal++; //scanner_cc_port_num
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            fieldOrdinal++; //panel_cc_port_num
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            fieldOrdinal++; //do_connect
                            rec.SetValue(fieldOrdinal, ((string)row[fieldOrdinal] == "1") ? 1 : 0);
                            fieldOrdinal++; //workorderid
                            rec.SetValue(fieldOrdinal, Convert.ToInt32(row[fieldOrdinal]));
                            fieldOrdinal++; //is_full_disconnect
                            rec.SetValue(fieldOrdinal, ((string)row[fieldOrdinal] == "1") ? 1 : 0);
                            rs.Insert(rec);
                        }
                        break;
                    // Only the type and scanner port number are stored.
                    // LoadScannerPortScanFromLastSavedState later uses just the first such row.
                    case (SCANNER_PORT_SCAN_TABLE):
                        foreach (DataRow row in table.Rows)
                        {
                            fieldOrdinal = 0; //type
                            rec.SetValue(fieldOrdinal, ((string)row[fieldOrdinal] == "1") ? 1 : 0);
                            fieldOrdinal++; //scanner_port_num
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            rs.Insert(rec);
                        }
                        break;
                    case (PC_PORT_TABLE):
                        foreach (DataRow row in table.Rows)
                        {
                            fieldOrdinal = 0; //type
                            rec.SetValue(fieldOrdinal, ((string)row[fieldOrdinal] == "1") ? 1 : 0);
                            fieldOrdinal++; //scanner_port_num
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            fieldOrdinal++; //panel_port_num
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            fieldOrdinal++; //is_enabled
                            rec.SetValue(fieldOrdinal, ((string)row[fieldOrdinal] == "1") ? 1 : 0);
                            rs.Insert(rec);
                        }
                        break;
                    // Each row only marks one lit port LED. LoadPortLedsFromLastSavedState
                    // switches on the LED of every port listed here.
                    case (PANEL_PORT_LED_TABLE):
                        foreach (DataRow row in table.Rows)
                        {
                            fieldOrdinal = 0; //type
                            rec.SetValue(fieldOrdinal, ((string)row[fieldOrdinal] == "1") ? 1 : 0);
                            fieldOrdinal++; //scanner_port_num
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            fieldOrdinal++; //panel_port_num
                            rec.SetValue(fieldOrdinal, Convert.ToByte(row[fieldOrdinal]));
                            rs.Insert(rec);
                        }
                        break;
                    // Any other table name fails the call, and ResetScannerFromServer then rolls
                    // back the whole reset.
                    default:
                        return false;
                }
            }
            catch (Exception)
            {
                //do nothing, file will anyway be deleted
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the in-memory scanner from the local database. RemoveAllObjects first empties
        /// the model, then each loader reads one table and applies it. Panels load first because
        /// every later loader finds its rows through scanner.GetPanel. The chain stops at the first
        /// loader that returns false, which leaves the model partly loaded. GC.Collect runs in
        /// finally whatever the outcome.
        /// </summary>
        public bool ResetScannerToLastSavedState(ScannerProxy scanner)
        {
            try
            {
                //clean all dynamic objects from scanner
                scanner.RemoveAllObjects();

                //load all panels
                if (!this.LoadPanelsFromLastSavedState(scanner)) 
                    return false;
                //load all outlets
                if (!this.LoadOutletsFromLastSavedState(scanner))
                    return false;
                //load all port connection
                if (!this.LoadPortConnectionFromLastSavedState(scanner))
                    return false;
                //load patch cords
                if (!this.LoadPatchcordsFromLastSavedState(scanner))
                    return false;
                //load leds
                if (!this.LoadPortLedsFromLastSavedState(scanner))
                    return false;
                //load work orders
                if (!this.LoadWorkOrderFromLastSavedState(scanner))
                    return false;
                //load scans
                if (!this.LoadScannerPortScanFromLastSavedState(scanner))
                    return false;

                // Patch cord port enable flags load after the patch cords themselves, and switch
                // connections load last. A loader whose query returns no reader also returns false
                // and ends the chain here.
                if (!this.LoadPatchcordPortFromLastSavedState(scanner))
                    return false;      
                if (!this.LoadSwitchPortConnectionsFromLastSavedState(scanner))
                    return false;
            }
            catch (Exception)
            {
                Log.Instance.WriteLine("Failed to initialize the scanner from the last saved state", Log.Severity.CriticalError);
                return false;
            }
            finally
            {
                GC.Collect();
            }

            return true;
        }

        /// <summary>
        /// Reads every port_connector row and applies its connected and enabled flags to the
        /// matching port's PortConnector, leaving everything else about the port unchanged.
        /// </summary>
        private bool LoadPortConnectionFromLastSavedState(ScannerProxy scanner)
        {
            string sql = "SELECT type, scanner_port_num, panel_port_num, is_connected, is_enabled FROM port_connector";
            using (SqlCeDataReader reader = this.ExecuteQuery(sql))
            {
                if (null == reader)
                {
                    Log.Instance.WriteLine("Error loading port connection status from the database", Log.Severity.Error);
                    return false;
                }

                try
                {
                    while (reader.Read())
                    {
                        // The type column is a bit. GetBoolean gives false or true, Convert.ToByte
                        // turns that into 0 or 1, and Enum.ToObject makes the ScannerPortType with
                        // that value. The other loaders use the same mapping.
                        ScannerPortType scannerPortType = (ScannerPortType)Enum.ToObject(typeof(ScannerPortType), Convert.ToByte(reader.GetBoolean(0)));

                        byte scannerPortNum = reader.GetByte(1);
                        byte panelPortNum = reader.GetByte(2);
                        bool isConnected = reader.GetBoolean(3);
                        bool isEnabled = reader.GetBoolean(4);
                                               
                        // Ports that do not implement IConnectorPort are skipped. If GetPanel
                        // returns null, the GetPort call throws; the catch below then logs the
                        // error and fails the whole load.
                        if (scanner.GetPanel(scannerPortType, scannerPortNum).GetPort(panelPortNum) is IConnectorPort)
                        {
                            IConnectorPort connectorPort = (IConnectorPort)scanner.GetPanel(scannerPortType, scannerPortNum).GetPort(panelPortNum);
                            if (connectorPort != null)
                            {
                                connectorPort.PortConnector.SetConnected(isConnected, false);
                                connectorPort.PortConnector.IsEnabled = isEnabled;
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception error)
                {
                    Log.Instance.WriteLine("Failed to initialize port connectors from the database: " + error.Message, Log.Severity.Error);
                    return false;
                }
                finally
                {
                    // CloseReader closes the reader and also the connection that ExecuteQuery left
                    // open. The using block afterwards disposes a reader that is already closed.
                    CloseReader(reader);
                }
            }
            sql = null;
            return true;
        }

        /// <summary>
        /// Each patchcord row names a PP panel and port and a CC panel and port. Both ports are
        /// cast to PatchCordSupportPort, so a port of any other kind throws and fails the load. A
        /// row can be both connected and designed; in that case Connect runs first and AddToDesign
        /// second for the same pair.
        /// </summary>
        private bool LoadPatchcordsFromLastSavedState(ScannerProxy scanner)
        {
            string sql = "SELECT scanner_pp_port_num, panel_pp_port_num, scanner_cc_port_num, panel_cc_port_num, is_connected, is_designed FROM patchcord";
            using (SqlCeDataReader reader = this.ExecuteQuery(sql))
                                    {
                if (null == reader)
                {
                    Log.Instance.WriteLine("Unable to get a list of patchcords from the database.", Log.Severity.CriticalError);
                    return false;
                }


                try
                {
                    while (reader.Read())
                    {
                        Panel ppPanel = scanner.GetPanel(ScannerPortType.PP, reader.GetByte(0));
                        PatchCordSupportPort ppPort = (PatchCordSupportPort)ppPanel.GetPort(reader.GetByte(1));

                        Panel ccPanel = scanner.GetPanel(ScannerPortType.CC, reader.GetByte(2));
                        PatchCordSupportPort ccPort = (PatchCordSupportPort)ccPanel.GetPort(reader.GetByte(3));

                        bool isConnected = reader.GetBoolean(4);
                        bool isDesigned = reader.GetBoolean(5);

                        if (isConnected)
                        {
                            PatchCord.Connect(scanner, ppPort, ccPort, false);
                        }
                        if (isDesigned)
                        {
                            PatchCord.AddToDesign(scanner, ppPort, ccPort);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    Log.Instance.WriteLine("Failed to initialize patchcords from the database, Error:" + e.Message, Log.Severity.Error);
                    // The reader is closed here and again in finally. CloseReader checks IsClosed,
                    // and CloseConnection returns at once on a closed connection, so the second
                    // call has no further effect.
                    CloseReader(reader);
                    return false;
                }
                finally
                {
                    CloseReader(reader);
                }
            }
            sql = null;
            return true;
        }

        /// <summary>
        /// SELECT * is read by position, so the seven columns must stay in the order scanner_pp,
        /// panel_pp, scanner_cc, panel_cc, do_connect, workorderid, is_full_disconnect. That is the
        /// order addPatchCordWorkOrder writes them in. The out value hasBundleConflicts is not used
        /// here.
        /// </summary>
        private bool LoadWorkOrderFromLastSavedState(ScannerProxy scanner)
        {
            string sql = "SELECT * FROM patchcord_workorder";
            using (SqlCeDataReader reader = this.ExecuteQuery(sql))
            {
                if (null == reader)
                {
                    Log.Instance.WriteLine("Unable to get a list of workorders from the database.", Log.Severity.CriticalError);
                    return false;
                }

                try
                {
                    while (reader.Read())
                    {
                        byte scannerPPPortNum = reader.GetByte(0);
                        byte panelPPPortNum = reader.GetByte(1);
                        byte scannerCCPortNum = reader.GetByte(2);
                        byte panelCCPortNum = reader.GetByte(3);
                        bool isConnect = reader.GetBoolean(4);
                        int workOrderID = reader.GetInt32(5);
                        bool isFullDisconnect = reader.GetBoolean(6);

                        bool hasBundleConflicts;
                        // Best effort loading. ignore any error that occurs while recalculating in PatchCordWorkOrder() constructor.
                        PatchCordWorkOrder.CreateWorkOrder(scanner, scannerPPPortNum, panelPPPortNum, scannerCCPortNum, panelCCPortNum, isConnect, isFullDisconnect, workOrderID, out hasBundleConflicts);
                    }
                }

                catch (ThreadAbortException)
                {
                }
                catch (Exception error)
                {
                    Log.Instance.WriteLine("Failed to initialize workorders from the database, Error:" + error.Message, Log.Severity.Error);
                    CloseReader(reader);
                    return false;
                }
                finally
                {
                    CloseReader(reader);
                }
            }
            sql = null;
            return true;
        }

        /// <summary>
        /// Applies the status, enabled flag and PoE mode of each outlet row to its port's Outlet.
        /// Rows whose panel no longer exists are collected as one entry per type and scanner port,
        /// and after the reader loop those panels' outlet rows are deleted from the table.
        /// </summary>
        private bool LoadOutletsFromLastSavedState(ScannerProxy scanner)
        {
            string sql = "SELECT type,scanner_port_num,panel_port_num,outlet_status,is_enabled, poe FROM outlet";
            using (SqlCeDataReader reader = this.ExecuteQuery(sql))
            {
                if (null == reader)
                {
                    Log.Instance.WriteLine("Unable to get a list of outlet ports from the database.", Log.Severity.CriticalError);
                    return false;
                }

                try
                {
                    List<KeyValuePair<ScannerPortType, byte>> outletsToDelete = new List<KeyValuePair<ScannerPortType, byte>>();

                    while (reader.Read())
                    {
                        ScannerPortType type = (ScannerPortType)Enum.ToObject(typeof(ScannerPortType), Convert.ToByte(reader.GetBoolean(0)));
                        byte scannerPortNum = reader.GetByte(1);
                        Panel panel = scanner.GetPanel(type, scannerPortNum);
                        if (panel == null)
                        {
                            KeyValuePair<ScannerPortType, byte> outletToDelete = new KeyValuePair<ScannerPortType, byte>(type, scannerPortNum);
                            // KeyValuePair is a struct, so Contains compares type and port field
                            // by field. A panel with 24 orphaned outlet rows therefore yields one
                            // entry and one DELETE.
                            if (!outletsToDelete.Contains(outletToDelete))
                                outletsToDelete.Add(outletToDelete);
                            continue;
                        }
                        // The port is cast to IOutletPort, so a port of any other kind throws and
                        // fails the whole load.
                        IOutletPort outletPort = (IOutletPort)panel.GetPort(reader.GetByte(2));
                        outletPort.Outlet.Status = (OutletStatus)reader.GetByte(3);
                        if (outletPort.Outlet.Status != OutletStatus.Open) {
                            // Panel and port numbers are logged one-based: panel.Number 0 with
                            // panel port 4 prints as 1:5.
                            Log.Instance.WriteLine(String.Format("Outlet {0}{1}:{2} Status: {3}", panel.Type, (panel.Number + 1), (reader.GetByte(2) + 1), outletPort.Outlet.Status), Log.Severity.Trace);
                        }
                        outletPort.Outlet.IsEnabled = reader.GetBoolean(4);
                        if (outletPort.Outlet.IsEnabled) {
                            Log.Instance.WriteLine(String.Format("Outlet {0}{1}:{2} Enabled", panel.Type, (panel.Number + 1), (reader.GetByte(2) + 1)), Log.Severity.Trace);
                        }
                        // The stored byte becomes a PoeMode through Enum.ToObject. Enum.ToObject
                        // does not check that the value is a defined member, and the status cast
                        // above behaves the same way.
                        outletPort.Outlet.SetPoe((PoeMode)Enum.ToObject(typeof(PoeMode), reader.GetByte(5)));
                    }
                    foreach (KeyValuePair<ScannerPortType, byte> panelToDelete in outletsToDelete)
                    {
                        // This DELETE runs while the reader from ExecuteQuery is still open.
                        // OpenConnection finds the connection already open and reuses it.
                        _sql = new StringBuilder("DELETE FROM outlet WHERE type=");
                        _sql.Append((byte)panelToDelete.Key);
                        _sql.Append(" AND scanner_port_num=");
                        _sql.Append(panelToDelete.Value);

                        int rowsDeleted;

                        this.ExecuteNonQueryTransaction(_sql.ToString(), out rowsDeleted);
                        // A DELETE that removes no rows fails the load at once, and any orphan
                        // panels still waiting in the list are not deleted.
                        if (rowsDeleted == 0)
                        {
                            return false;
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception error)
                {
                    Log.Instance.WriteLine("Failed to initialize outlet ports from the database, Error:" + error.Message, Log.Severity.Error);
                    CloseReader(reader);
                    return false;
                }
                finally
                {
                    CloseReader(reader);
                }
            }
            sql = null;
            return true;
        }

        /// <summary>
        /// Creates each stored panel through scanner.LoadDbPanel and logs it, then calls
        /// InitConnectedPanels to power on the panels the hardware reports as connected. The reader
        /// is not in a using block; CloseReader closes it in the row-level catch and again in
        /// finally. The p2P_scan column at position 9 is read along with the other columns and
        /// handed to LoadDbPanel.
        /// </summary>
        private bool LoadPanelsFromLastSavedState(ScannerProxy scanner)
        {
            string sql = "SELECT type, scanner_port_num, panel_id, is_attached, is_enabled, is_connected, connect_type, hardware, firmware, p2P_scan, hw_type, box_type, panel_num_of_ports FROM scanner_port";
            SqlCeDataReader reader = this.ExecuteQuery(sql);
            if (null == reader)
            {
                Log.Instance.WriteLine("Unable to get a list of panels from the database.", Log.Severity.CriticalError);
                return false;
            }
            try
            {
                while (reader.Read())
                {
                    try
                    {
                        ScannerPortType type = (ScannerPortType)Enum.ToObject(typeof(ScannerPortType), Convert.ToByte(reader.GetBoolean(0)));
                        byte scannerPortNum = reader.GetByte(1);

                        int panelId = reader.GetInt32(2);
                        bool isAttached = reader.GetBoolean(3);
                        bool isActive = reader.GetBoolean(4);
                        bool isConnected = reader.GetBoolean(5);
                        ConnectType connectType = (ConnectType)reader.GetByte(6);
                        int hardware = reader.GetInt32(7);
                        int firmware = reader.GetInt32(8);
                        bool p2PScan = reader.GetBoolean(9);
                        byte hwType = reader.GetByte(10);
                        byte boxType = reader.GetByte(11);
                        byte panelNumOfPorts = reader.GetByte(12);

                        scanner.LoadDbPanel(type, scannerPortNum, panelId, isAttached, isActive, isConnected, connectType, hardware, firmware, p2PScan, hwType, boxType, panelNumOfPorts);
                        // scannerPortNum + 1 prints the port one-based. Firmware and hardware go
                        // through Panel's decorated-version helpers instead of being printed as
                        // raw integers.
                        Log.Instance.WriteLine(String.Format("Panel loaded: {0} {1} Connected:{2} ID:{3} FW:{4} HW:{5} Connect: {6} {7} {8}", new object[] { type.ToString(), scannerPortNum + 1, isConnected, panelId, Panel.GetDecoratedSoftwareVersion(firmware), Panel.GetDecoratedHardwareVersion(hardware), connectType.ToString(), isAttached ? "Attached" : "Disattached", isActive ? "Activated" : "Deactivated" }), Log.Severity.Trace);
                    }
                    catch (ThreadAbortException)
                    {
                        //dont' care.
                    }
                    catch (Exception error)
                    {
                        Log.Instance.WriteLine("Failed to initialize panel from the database, Error:" + error.Message, Log.Severity.Error);
                        CloseReader(reader);
                        return false;
                    }
                }
                // Runs only after every row has been loaded, because InitConnectedPanels calls
                // scanner.GetPanel(type, k).PowerOn on each connected panel.
                this.InitConnectedPanels(scanner);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Failed to create scanner port object, Error:" + e.Message, Log.Severity.Warning);
                return false;
            }
            finally
            {
                CloseReader(reader);
            }
            sql = null;
            reader = null;

            return true;
        }
        
        /// <summary>
        /// Walks every panel index from 0 to NUMBER_OF_PANELS-1 for both port types. Outside
        /// factory mode, a panel that ScannerProxy does not report as connected is skipped.
        /// Otherwise the hardware is asked directly, and for a connected panel the panel LED and
        /// port 0 LED are switched off, the panel is powered on and PP port 31 is selected.
        /// Afterwards PP and CC panel selection are both set to NUMBER_OF_PANELS, one past the
        /// highest index the loop used.
        /// </summary>
        private void InitConnectedPanels(ScannerProxy scanner)
        {
            for (byte k = 0; k < ScannerProxy.NUMBER_OF_PANELS; k++)
            {
                for (int i = 0; i < 2; i++)
                {
                    // Turns the loop counter into the port type: 0 on the first pass and 1 on the
                    // second, the same two values the type column stores.
                    ScannerPortType type = (ScannerPortType)(i == 0 ? (0) : (1));

                    // Sleep(0) gives up the rest of the time slice on each pass, so other ready
                    // threads can run between the hardware calls.
                    Thread.Sleep(0);
                    //  i = standard item tyle (0 = SP, 1 = CC)

                    //  k = standard item number (0 - 7)
                    if (!ScannerProxy.IsInFactoryMode && !ScannerProxy.IsPanelConnected(type, k)) continue;
                    bool isConnected = false;
                    // isPannelConnected reports through its return value whether the query worked,
                    // and through isConnected whether a panel is present. Both must be true before
                    // the panel is touched.
                    if (scanner.HardwareState.isPannelConnected((ScannerPortType)i, k, out isConnected))
                    {
                        if (isConnected)
                        {
                            ////  Turn red panel LED OFF
                            scanner.HardwareState.setPanelLed(false, (ScannerPortType)(i), k);
                            //  Turn red port LED OFF
                            scanner.HardwareState.setPortLed(false, (ScannerPortType)(i), k, 0);
                            //  Turn panel ON
                            scanner.GetPanel(type, k).PowerOn();
                            //  Select MAC-5
                            scanner.HardwareState.selectPpPort(31);
                        }
                    }
                }
            }

            HardwareAbstractionLayerImpl.selectPpPanel(ScannerProxy.NUMBER_OF_PANELS);
            HardwareAbstractionLayerImpl.selectCcPanel(ScannerProxy.NUMBER_OF_PANELS);
        }

        /// <summary>
        /// Only the first row is used, and the break leaves any further rows unread. An empty table
        /// sets nothing.
        /// </summary>
        private bool LoadScannerPortScanFromLastSavedState(ScannerProxy scanner)
        {
            string sql = "SELECT type, scanner_port_num FROM scanner_port_scan";
            using (SqlCeDataReader reader = this.ExecuteQuery(sql))
            {
                if (null == reader)
                {
                    return false;
                }

                try
                {
                    while (reader.Read())
                    {
                        ScannerPortType type = (ScannerPortType)Enum.ToObject(typeof(ScannerPortType), Convert.ToByte(reader.GetBoolean(0)));
                        byte scannerPortNum = reader.GetByte(1);
                        scanner.PortScan = new ScannerPortScan(type, scannerPortNum);
                        //there can only be 1 - if more then discrepancy
                        break;
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    Log.Instance.WriteLine("Failed to initialize scanner port scan from the database, Error:" + e.Message, Log.Severity.Warning);
                    return false;
                }
                finally
                {
                    CloseReader(reader);
                }
            }
            return true;
        }

        /// <summary>
        /// Sets IsEnabled on each listed port. Rows whose panel is missing are skipped. The port is
        /// cast to PatchCordSupportPort, so a port of any other kind throws and fails the load.
        /// </summary>
        private bool LoadPatchcordPortFromLastSavedState(ScannerProxy scanner)
        {
            string sql = "SELECT type, scanner_port_num, panel_port_num, is_enabled FROM patchcord_port";
            using (SqlCeDataReader reader = this.ExecuteQuery(sql))
            {
                if (null == reader)
                {
                    return false;
                }

                try
                {
                    while (reader.Read())
                    {
                        ScannerPortType type = (ScannerPortType)Enum.ToObject(typeof(ScannerPortType), Convert.ToByte(reader.GetBoolean(0)));
                        byte scannerPortNum = reader.GetByte(1);
                        byte panelPortNum = reader.GetByte(2);
                        bool isEnabled = reader.GetBoolean(3);
                        Panel panel = scanner.GetPanel(type, scannerPortNum);
                        if (panel != null)
                        {
                            PatchCordSupportPort port = (PatchCordSupportPort)panel.GetPort(panelPortNum);
                            port.IsEnabled = isEnabled;
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    Log.Instance.WriteLine("Failed to initialize patch cord port scan from the database, Error:" + e.Message, Log.Severity.Error);
                    return false;
                }
                finally
                {
                    CloseReader(reader);
                }
            }
            return true;
        }

        /// <summary>
        /// Lights the LED of every listed port through SetPortLed(true, false). Rows whose panel is
        /// missing are skipped.
        /// </summary>
        private bool LoadPortLedsFromLastSavedState(ScannerProxy scanner)
        {
            string sql = "SELECT type, scanner_port_num, panel_port_num FROM panel_port_led";
            using (SqlCeDataReader reader = this.ExecuteQuery(sql))
            {
                if (null == reader)
                {
                    return false;
                }

                try
                {
                    while (reader.Read())
                    {
                        ScannerPortType type = (ScannerPortType)Enum.ToObject(typeof(ScannerPortType), Convert.ToByte(reader.GetBoolean(0)));
                        byte scannerPortNum = reader.GetByte(1);
                        byte panelPortNum = reader.GetByte(2);
                        Panel panel = scanner.GetPanel(type, scannerPortNum);
                        if (panel != null)
                        {
                            Port port = panel.GetPort(panelPortNum);
                            port.SetPortLed(true, false);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    Log.Instance.WriteLine("Failed to initialize Port LED status from the database, Error:" + e.Message, Log.Severity.Error);
                    return false;
                }
                finally
                {
                    CloseReader(reader);
                }
            }
            return true;
        }

        /// <summary>
        /// Makes two passes over switch_port_connections. The first connects each stored pair of
        /// ports, skipping rows whose panel is missing or whose ports are not ISwitchPort. The
        /// second finds panels that have a one-sided connection and flags them.
        /// </summary>
        private bool LoadSwitchPortConnectionsFromLastSavedState(ScannerProxy scanner)
        {
            string sql = "SELECT type,scanner_port_num,connected_from,connected_to, is_high FROM switch_port_connections";
            SqlCeDataReader reader = this.ExecuteQuery(sql);
            if (null == reader)
            {
                return false;
            }

            try
            {
                while (reader.Read())
                {
                    ScannerPortType type = (ScannerPortType)Enum.ToObject(typeof(ScannerPortType), Convert.ToByte(reader.GetBoolean(0)));
                    byte scannerPortNum = reader.GetByte(1);
                    byte connectedFrom = reader.GetByte(2);
                    byte connectedTo = reader.GetByte(3);
                    bool isHigh = reader.GetBoolean(4);
                    Panel panel = scanner.GetPanel(type, scannerPortNum);
                    if (panel != null)
                    {
                        ISwitchPort port1 = panel.GetPort(connectedFrom) as ISwitchPort;
                        ISwitchPort port2 = panel.GetPort(connectedTo) as ISwitchPort;
                        if (port1 != null && port2 != null)
                        {
                            port1.Switch.ConnectToSwitchPort(port2.Switch, isHigh, false);
                        }
                    }

                }


                // The self LEFT JOIN looks for each row's mirror, meaning the same type and
                // scanner port with from and to swapped; WHERE T2.scanner_port_num IS NULL keeps
                // rows without one. Example: rows 3→5 and 5→3 pair up and drop out, while a lone
                // 7→8 with no 8→7 survives. DISTINCT reports each panel once, however many
                // unpaired rows it has.
                sql = "SELECT DISTINCT T1.type, T1.scanner_port_num";
                sql += " FROM switch_port_connections AS T1 LEFT JOIN switch_port_connections AS T2";
                sql += " ON T1.type = T2.type AND T1.scanner_port_num = T2.scanner_port_num AND T1.connected_from = T2.connected_TO AND T1.connected_to = T2.connected_from";
                sql += " WHERE T2.scanner_port_num IS NULL";
                reader = ExecuteQuery(sql);
                if (null == reader)
                {
                    return false;
                }
                while (reader.Read())
                {
                    ScannerPortType type = (ScannerPortType)Enum.ToObject(typeof(ScannerPortType), Convert.ToByte(reader.GetBoolean(0)));
                    byte scannerPortNum = reader.GetByte(1);
                    Panel panel = scanner.GetPanel(type, scannerPortNum);
                    // Only panels whose PoE mode is Default (off) get marked as suspected; the flag is never
                    // cleared here.
                    if (panel != null && panel.GetPoeMode() == PoeMode.Default) panel.IsPoeSuspected = true;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Failed to initialize switch port connections from the database, Error:" + e.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                CloseReader(reader);
            }
            return true;
        }


        /// <summary>
        /// Sends a query to the database
        /// </summary>
        /// <param name="sql">The sql query command to execute</param>
        /// <returns>A sql data reader to read the query results</returns>
        public SqlCeDataReader ExecuteQuery(String sql)
        {
            // The command is created before the connection is opened. On success the reader is
            // returned with the connection still open, so the caller must pass it to CloseReader.
            // Any failure is logged and gives null, which each loader in this class checks before
            // reading.
            SqlCeCommand command = this._conn.CreateCommand();
            command.CommandText = sql;
            try
            {
                if (!this.OpenConnection())
                {
                    return null;
                }
                return command.ExecuteReader();
            }
            catch (ThreadAbortException)
            {
                //swallow exception if thread is terminated
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error executing SQL query:" + sql + " ,error:" + e.Message, Log.Severity.Error);
            }
            return null;

        }

        /// <summary>
        /// Fills a whole DataSet through SqlCeDataAdapter and closes the connection in finally, so
        /// no open reader is left behind. Returns false, with result still null, when the
        /// connection cannot be opened, and false after logging when the query throws.
        /// </summary>
        public bool ExecuteQuery(String sql, out DataSet result)
        {
            result = null;
            try
            {
                if (!this.OpenConnection())
                {
                    return false;
                }
                SqlCeCommand cmd = this._conn.CreateCommand();
                cmd.CommandText = sql;
                SqlCeDataAdapter a = new SqlCeDataAdapter(cmd);

                result = new DataSet();
                a.Fill(result);
                a.Dispose();
                a = null;
                GC.Collect();
            }
            catch (ThreadAbortException)
            {
                //swallow exception if thread is terminated
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error executing SQL query:" + sql + " ,error:" + e.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                this.CloseConnection();
            }
            return true;

        }

        public void LoadSql()
        {
        }

        #region General methods

        /// <summary>
        /// Returns at once when the connection is already open. Otherwise it builds the connection
        /// string from the configured data source and creates a new SqlCeConnection without opening
        /// it; OpenConnection opens it later. A closed connection is therefore replaced by a new
        /// object on every call.
        /// </summary>
        private bool Connect()
        {
            //load the sql library
            this.LoadSql();

            //check if we are already connected and just return ok
            if (null != this._conn && this._conn.State == ConnectionState.Open)
            {
                return true;
            }

            String dataSource;
            if (!Configuration.Instance.TryGetValue(Configuration.KEY_DATABASE_DATA_SOURCE, out dataSource))
            {
                Log.Instance.WriteLine("Missing datasource in config file, key=" + Configuration.KEY_DATABASE_DATA_SOURCE, Log.Severity.CriticalError);
                return false;
            }
            this._connectionString = "data source=" + dataSource + "; LCID=1033; Password=\"<db-password>\"; Encrypt = FALSE;";
            try
            {
                this._conn = new SqlCeConnection(this._connectionString);
            }
            catch (ThreadAbortException)
            {
                //swallow exception if thread is terminated
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Failed to open a connection to the database" + dataSource + ", error:" + e.Message, Log.Severity.CriticalError);
                return false;
            }
            return true;

        }

        /// <summary>
        /// True only while the connection object exists and is open. Between statements it is
        /// normally closed, because most calls close it when they finish.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return null != this._conn && this._conn.State == ConnectionState.Open;
            }
        }


        /// <summary>
        /// Replaces the database file with an empty one built from the creation script. It closes
        /// the connection, loads the script, deletes the old file, creates the new database,
        /// reconnects and runs every script statement inside one transaction. The script is read
        /// before the file is deleted, so a missing or unreadable script leaves the existing
        /// database in place. The updating flag is raised throughout and cleared in finally.
        /// </summary>
        public bool CreateNew()
        {
            try
            {
                changeUpdatingDBState(true);
                if (this.IsConnected)
                {
                    this._conn.Close();
                }
                //Create the file
                String dataSource;
                Configuration cnf = Configuration.Instance;
                if (!cnf.TryGetValue(Configuration.KEY_DATABASE_DATA_SOURCE, out dataSource))
                {
                    Log.Instance.WriteLine("Missing datasource in config file, key=" + Configuration.KEY_DATABASE_DATA_SOURCE, Log.Severity.CriticalError);
                    return false;
                }
                String connstr = "data source=" + dataSource + "; LCID=1033; Password=\"<db-password>\"; Encrypt = FALSE;";
                //load creation script//remove special chars and trailing
                String[] scripts = this.LoadCreationScript();
                if (null == scripts)
                {
                    return false;
                }
                try
                {
                    if (File.Exists(dataSource))
                    {
                        File.Delete(dataSource);
                    }
                }
                catch (ThreadAbortException)
                {
                    //swallow exception if thread is terminated
                }
                catch (Exception e)
                {
                    Log.Instance.WriteLine("Error deleting an old database file:" + dataSource + ", error:" + e.Message, Log.Severity.Info);
                }
                SqlCeEngine engine;

                try
                {
                    engine = new SqlCeEngine(connstr);
                    engine.CreateDatabase();
                }
                catch (ThreadAbortException)
                {
                    //swallow exception if thread is terminated
                }
                catch (Exception e)
                {
                    Log.Instance.WriteLine("Failed to create a new database" + dataSource + ", error:" + e.Message, Log.Severity.Error);
                    return false;
                }

                Log.Instance.WriteLine("New database has been successfully created", Log.Severity.Info);

                // The connection was closed above, so Connect builds a new connection object for
                // the fresh file.
                if (!this.Connect())
                {
                    return false;
                }

                if (!this.BeginTransaction())
                {
                    Log.Instance.WriteLine("Failed to execute database creation script, cannot begin transaction", Log.Severity.Error);
                }

                // The script is split on ';', so the piece after the final semicolon is usually
                // empty; ExecuteNonQuery trims it and returns true without running anything. Any
                // failing statement rolls back the whole script and ends the method with false.
                foreach (String sql in scripts)
                {
                    if (!this.ExecuteNonQuery(sql, out this._rowsEffected))
                    {
                        Log.Instance.WriteLine("Failed to execute database creation script", Log.Severity.Error);
                        this.Rollback();
                        return false;
                    }
                }

                this.Commit();
                Log.Instance.WriteLine("Database creation script has been executed", Log.Severity.Info);

                StartupManager.Instance.DeleteDbPathFromRegistry();
                GC.Collect();
                return true;
            }
            finally
            {
                changeUpdatingDBState(false);
            }
        }


        /// <summary>
        /// Opens the connection first and allows only one explicit transaction at a time. A second
        /// call before Commit or Rollback logs an error and returns false. While the transaction is
        /// active, statements run through ExecuteNonQuery keep the connection open.
        /// </summary>
        public bool BeginTransaction()
        {
            if (!this.OpenConnection())
            {               
                return false;
            }
            if (null != this._transaction)
            {
                Log.Instance.WriteLine("Can't start new transaction, another transaction is already active", Log.Severity.Error);
                return false;
            }
            this._transaction = this._conn.BeginTransaction();
            return true;
        }

        /// <summary>
        /// Returns false when no transaction is active. Otherwise it undoes everything done since
        /// BeginTransaction, clears _transaction so single-statement writers can run again, and
        /// closes the connection.
        /// </summary>
        public bool Rollback()
        {
            if (null == this._transaction)
            {
                return false;
            }
            this._transaction.Rollback();
            this._transaction = null;
            this.CloseConnection();
            return true;
        }

        /// <summary>
        /// Same contract as Rollback, except that the changes are kept. Both close the connection,
        /// so the next statement reopens it.
        /// </summary>
        public bool Commit()
        {
            if (null == this._transaction)
            {
                return false;
            }
            this._transaction.Commit();
            this._transaction = null;
            this.CloseConnection();
            return true;
        }

        /// <summary>
        /// Reads the configured script file and splits it into statements. Newlines, carriage
        /// returns and tabs become spaces, the text is trimmed and then split on ';'. Example:
        /// "CREATE TABLE a (x int);\nCREATE TABLE b (y int);" gives "CREATE TABLE a (x int)", "
        /// CREATE TABLE b (y int)" and "". The ConvertTo methods pick statements by these indexes.
        /// </summary>
        private String[] LoadCreationScript()
        {
            String scriptFile;
            if (!Configuration.Instance.TryGetValue(Configuration.KEY_DATABASE_CREATE_SCRIPT, out scriptFile))
            {
                Log.Instance.WriteLine("Missing database creation script in a config file, key=" + Configuration.KEY_DATABASE_CREATE_SCRIPT, Log.Severity.CriticalError);
                return null;
            }
            try
            {
                String script;
                TextReader reader = new StreamReader(scriptFile);
                script = reader.ReadToEnd();
                script = script.Replace("\n", " ");
                script = script.Replace("\r", " ");
                script = script.Replace("\t", " ");
                script = script.Trim();
                return script.Split(';');
            }
            catch (ThreadAbortException)
            {
                //swallow exception if thread is terminated
                return null;
            }
            catch(Exception e)
            {
                Log.Instance.WriteLine("Fail to read a script from file '" + scriptFile + "', error:" + e.Message, Log.Severity.Error);
                return null;
            }
        }


        /// <summary>
        /// Runs one statement on the connection and reports its affected-row count. Empty or
        /// whitespace-only text succeeds without running anything. Unlike
        /// ExecuteNonQueryTransaction, it starts no transaction of its own, so during CreateNew's
        /// script every statement shares the one open connection until Commit.
        /// </summary>
        public bool ExecuteNonQuery(string sql, out int nRowsEffected)
        {
            SqlCeCommand command = null;
            nRowsEffected = 0;
            try
            {
                if (null == this._conn)
                {
                    return false;
                }
                if (!this.OpenConnection())
                {
                    return false;
                }
                //check if it is not a empty query
                sql = sql.Trim();
                if (sql.Length == 0)
                {
                    return true;
                }
                command = this._conn.CreateCommand();
                command.CommandText = sql;
                nRowsEffected = command.ExecuteNonQuery();
            }
            catch (ThreadAbortException)
            {
                //swallow exception if thread is terminated 
                return false;
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Failure to execute non query sql:" + sql + "  error:" + e.Message, Log.Severity.Warning);
                return false;
            }
            finally
            {
                // Inside a BeginTransaction span the connection has to stay open, because closing
                // it would end the transaction. Commit or Rollback close it instead.
                if (this._transaction == null)
                {
                    this.CloseConnection();
                }
            }
            return true;
        }

        /// <summary>
        /// Runs one statement in its own Serializable transaction and commits with
        /// CommitMode.Immediate, which writes the change to the file at once. Returns false without
        /// running anything when the connection is missing or cannot be opened, or when another
        /// transaction is already active. On any exception the statement is rolled back, logged and
        /// reported as false. The connection is closed once no transaction remains.
        /// </summary>
        public bool ExecuteNonQueryTransaction(string sql, out int nRowsEffected)
        {
            bool ret = false;
            SqlCeCommand command = null;
            nRowsEffected = 0;
            try
            {
                //use start transaction instead - the execute non query transaction is automatically called from scanner abstraction layer and the response is parsed -> requiering commit
                if (null == this._conn)
                {
                    return ret;
                }
                if (!this.OpenConnection() || null != this._transaction)
                {
                    return ret;
                }

                this._transaction = this._conn.BeginTransaction(IsolationLevel.Serializable);

                //check if it is not a empty query
                sql = sql.Trim();
                if (sql.Length == 0)
                {
                    this._transaction = null;
                    return true;
                }
                command = this._conn.CreateCommand();
                command.CommandText = sql;
                command.Transaction = this._transaction;
                nRowsEffected = command.ExecuteNonQuery();
                this._transaction.Commit(CommitMode.Immediate);
                ret = true;
                this._transaction = null;
            }
            catch (ThreadAbortException)
            {
                // Rolling back on a thread abort keeps a half-run statement out of the file and
                // clears _transaction, so later writers on this instance are not refused.
                if (null != this._transaction)
                {
                    this._transaction.Rollback();
                    this._transaction = null;
                }
                //swallow exception if thread is terminated
                ret = false;
            }
            catch (Exception e)
            {
                if (null != this._transaction)
                {
                    this._transaction.Rollback();
                    this._transaction = null;
                }
                Log.Instance.WriteLine("Failure to execute non query sql:" + sql + "  error:" + e.Message, Log.Severity.Warning);
                ret = false;
            }
            finally
            {
                if (this._transaction == null)
                {
                    this.CloseConnection();
                }
            }
            return ret;

        }

        /// <summary>
        /// The return value says whether all four archive queries ran, and isEmpty says whether any
        /// of them found rows. isEmpty turns false as soon as any one of scanner_port_archive,
        /// patchcord_archive, outlet_archive or leds_archive has a row; for example, a single
        /// archived LED row alone gives false. A failed query returns false with isEmpty still
        /// true.
        /// </summary>
        public bool IsArchiveEmpty(out bool isEmpty)
        {
            isEmpty = true;
            try
            {
                DataSet result = null;
                bool portArchive = false;
                bool outletArchive = false;
                bool pcArchive = false;
                bool ledsArchive = false;
                if (false == this.ExecuteQuery("SELECT type FROM scanner_port_archive", out result) || result == null)
                {
                    return false;
                }
                if (result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0)
                {
                    portArchive = true;
                }
                if (false == this.ExecuteQuery("SELECT scanner_pp_port_num FROM patchcord_archive", out result) || result == null)
                {
                    return false;
                }
                if (result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0)
                {
                    pcArchive = true;
                }
                if (false == this.ExecuteQuery("SELECT scanner_port_num FROM outlet_archive", out result) || result == null)
                {
                    return false;
                }
                if (result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0)
                {
                    outletArchive = true;
                }
                if (false == this.ExecuteQuery("SELECT scanner_pp_port_num FROM leds_archive", out result) || result == null)
                {
                    return false;
                }
                if (result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0)
                {
                    ledsArchive = true;
                }
                isEmpty = !(portArchive || outletArchive || pcArchive || ledsArchive);
            }
            catch (ThreadAbortException)
            {
                //swallow exception if thread is terminated
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error reading archive tables, Error:" + e.Message, Log.Severity.Error);
                return false;
            }
            return true;

        }

        /// <summary>
        /// Single quotes in the id are doubled so the value stays inside its SQL literal: the id
        /// a'b is written as 'a''b'. A null id appends nothing and is stored as an empty string.
        /// The status is stored as its byte value.
        /// </summary>
        public bool ArchiveCommandAck(string commandId, Status status)
        {
            _sql = new StringBuilder("INSERT INTO command_ack_archive (command_id, status) VALUES('");
            _sql.Append(commandId == null ? null : commandId.Replace("'", "''"));
            _sql.Append("', ");
            _sql.Append((byte)status);
            _sql.Append(")");

            return this.ExecuteNonQueryTransaction(_sql.ToString(), out _rowsEffected);
        }

        /// <summary>
        /// Returns the archived acknowledgements in the order the reader yields them. A null reader
        /// gives an empty list, and a read error returns whatever was collected before it.
        /// </summary>
        public List<KeyValuePair<string, Status>> GetArchivedCommandAcks()
        {
            List<KeyValuePair<string, Status>> acks = new List<KeyValuePair<string, Status>>(); 
            _sql = new StringBuilder("SELECT command_id, status FROM command_ack_archive");

            using (SqlCeDataReader reader = this.ExecuteQuery(_sql.ToString()))
            {
                try
                {
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            string commandId = reader.GetString(0);
                            Status status = (Status)reader.GetByte(1);
                            acks.Add(new KeyValuePair<string, Status>(commandId, status));
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    Log.Instance.WriteLine("Error loading archived command acks, Error: " + e.Message, Log.Severity.Error);
                }
                finally
                {
                    CloseReader(reader);
                }
            }
            return acks;
        }

        /// <summary>
        /// Deletes every row with this id, using the same quote doubling as ArchiveCommandAck. It
        /// succeeds even when no row matched, because the row count is not checked.
        /// </summary>
        public bool RemoveCommandAck(string commandId)
        {
            _sql = new StringBuilder("DELETE FROM command_ack_archive WHERE command_id = '");
            _sql.Append(commandId == null ? null : commandId.Replace("'", "''"));
            _sql.Append("'");

            return this.ExecuteNonQueryTransaction(_sql.ToString(), out _rowsEffected);
        }

        /// <summary>
        /// The insert list's column order must match what LoadWorkOrderFromLastSavedState reads by
        /// position. do_connect is written as the raw byte passed in, and isFullDisconnect as 1 or
        /// 0. The call succeeds only when exactly one row was inserted.
        /// </summary>
        public bool addPatchCordWorkOrder(byte scanner_pp_port_num, byte panel_pp_port_num, byte scanner_cc_port_num, byte panel_cc_port_num, byte do_connect, bool isFullDisconnect, int workorderid)
        {
            this._sql = new StringBuilder("INSERT INTO patchcord_workorder (scanner_pp_port_num,panel_pp_port_num,scanner_cc_port_num,panel_cc_port_num,do_connect,workorderid, is_full_disconnect) VALUES (");
            this._sql.Append(scanner_pp_port_num);
            this._sql.Append(",");
            this._sql.Append(panel_pp_port_num);
            this._sql.Append(",");
            this._sql.Append(scanner_cc_port_num);
            this._sql.Append(",");
            this._sql.Append(panel_cc_port_num);
            this._sql.Append(",");
            this._sql.Append(do_connect);
            this._sql.Append(",");
            this._sql.Append(workorderid);
            this._sql.Append(",");
            this._sql.Append(isFullDisconnect ? "1" : "0");
            this._sql.Append(")");

            if (!this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected) || this._rowsEffected != 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes by workorderid and succeeds only when exactly one row was removed. Zero matching
        /// rows logs an error and returns false; several matching rows are all deleted and still
        /// give false.
        /// </summary>
        public bool RemovePatchCordWorkOrder(int workorderid)
        {
            String sql = String.Format("DELETE FROM patchcord_workorder WHERE workorderid = {0}", workorderid);
            if (ExecuteNonQueryTransaction(sql, out _rowsEffected) && _rowsEffected == 1)
            {
                return true;
            }
            else
            {
                Log.Instance.WriteLine(String.Format("Failed to remove workorder {0} from DB", workorderid), Log.Severity.Error);
                return false;
            }
        }

        /// <summary>
        /// Succeeds when the insert reports at least one row. Flags are stored as 1 or 0, and the
        /// four end-point numbers form the key that RemovePatchcord, DesignPatchCord and
        /// ConnectPatchCord later match on.
        /// </summary>
        public bool AddPatchCord(byte ppPanelNumber, byte ppPortNumber, byte ccPanelNumber, byte ccPortNumber, bool isConnected, bool isDesigned)
        {
            this._sql = new StringBuilder("INSERT INTO patchcord (scanner_pp_port_num, panel_pp_port_num, scanner_cc_port_num, panel_cc_port_num, is_connected, is_designed) VALUES (");
            this._sql.Append(ppPanelNumber);
            this._sql.Append(" ,");
            this._sql.Append(ppPortNumber);
            this._sql.Append(" ,");
            this._sql.Append(ccPanelNumber);
            this._sql.Append(" ,");
            this._sql.Append(ccPortNumber);
            this._sql.Append(" ,");
            this._sql.Append(isConnected ? 1 : 0);
            this._sql.Append(" ,");
            this._sql.Append(isDesigned ? 1 : 0);
            this._sql.Append(" )");
            if (!this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected) || this._rowsEffected < 1)
            {
                Log.Instance.WriteLine("Error adding patchcord to the database", Log.Severity.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Inserts one outlet row without a poe value, since poe is not in the insert list. Returns
        /// true only when exactly one row was inserted; a thread abort skips the logged failure
        /// paths and falls through to that same check.
        /// </summary>
        public bool AddOutlet(ScannerPortType scannerPortType, byte panelNumber, byte portNumber, OutletStatus outletStatus, bool isEnabled)
        {
            int rowsEffected = 0;
            try
            {
                this._sql = new StringBuilder("INSERT INTO outlet (type, scanner_port_num, panel_port_num, outlet_status, is_enabled) VALUES (");
                this._sql.Append((byte)scannerPortType);
                this._sql.Append(",");
                this._sql.Append(panelNumber);
                this._sql.Append(",");
                this._sql.Append(portNumber);
                this._sql.Append(",");
                this._sql.Append((byte)outletStatus);
                this._sql.Append(",");
                this._sql.Append(isEnabled ? 1 : 0);
                this._sql.Append(")");
                if (!this.ExecuteNonQueryTransaction(this._sql.ToString(), out rowsEffected))
                {
                    Log.Instance.WriteLine("Error inserting new outlet into the database.", Log.Severity.Error);
                    return false;
                }
                this._sql = null;
            }
            catch (ThreadAbortException)
            {
                //swallow exception if thread is terminated
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error inserting outlet the database." + e.Message, Log.Severity.Error);
                this._sql = null;
                return false;
            }
            return rowsEffected == 1;
        }

        /// <summary>
        /// Stores one directed switch connection, from connectedFrom to connectedTo. The reverse
        /// direction is a separate row, and LoadSwitchPortConnectionsFromLastSavedState flags
        /// panels where one of the two directions is missing.
        /// </summary>
        public bool AddSwitchPortConnection(ScannerPortType scannerPortType, byte panelNumber, byte connectedFrom, byte connectedTo, bool isHigh)
        {
            int rowsEffected = 0;
            try
            {
                this._sql = new StringBuilder("INSERT INTO switch_port_connections (type,scanner_port_num,connected_from,connected_to, is_high) VALUES (");
                this._sql.Append((byte)scannerPortType);
                this._sql.Append(",");
                this._sql.Append(panelNumber);
                this._sql.Append(",");
                this._sql.Append(connectedFrom);
                this._sql.Append(",");
                this._sql.Append(connectedTo);
                this._sql.Append(",");
                this._sql.Append(isHigh ? "1" : "0");
                this._sql.Append(")");
                if (!this.ExecuteNonQueryTransaction(this._sql.ToString(), out rowsEffected))
                {
                    Log.Instance.WriteLine("Error inserting new switch connection to the database.", Log.Severity.Error);
                    return false;
                }
            }
            catch (ThreadAbortException)
            {
                //swallow exception if thread is terminated
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error inserting switch connection to the database." + e.Message, Log.Severity.Error);
                this._sql = null;
                return false;
            }
            return rowsEffected == 1;
        }


        /// <summary>
        /// Deletes only the one direction given; the mirror row, if there is one, needs its own
        /// call. Returns true only when exactly one row was deleted.
        /// </summary>
        public bool RemoveSwitchPortsConnection(ScannerPortType scannerPortType, byte panelNumber, byte connectedFrom, byte connectedTo)
        {
            int rowsEffected = 0;
            try
            {
                this._sql = new StringBuilder("DELETE FROM switch_port_connections WHERE type=");
                this._sql.Append((byte)scannerPortType);
                this._sql.Append(" AND scanner_port_num=");
                this._sql.Append(panelNumber);
                this._sql.Append(" AND connected_from=");
                this._sql.Append(connectedFrom);
                this._sql.Append(" AND connected_to=");
                this._sql.Append(connectedTo);
                if (!this.ExecuteNonQueryTransaction(this._sql.ToString(), out rowsEffected))
                {
                    Log.Instance.WriteLine("Error removing switch port connection from the database.", Log.Severity.Error);
                    return false;
                }
            }
            catch (ThreadAbortException)
            {
                //swallow exception if thread is terminated
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error removing switch port connection from the database." + e.Message, Log.Severity.Error);
                this._sql = null;
                return false;
            }
            return rowsEffected == 1;
        }

        /// <summary>
        /// Changes is_high on one directed connection. It succeeds even when no row matched,
        /// because the row count is not checked; the two port_connector updates below follow the
        /// same rule.
        /// </summary>
        public bool UpdateSwitchPortConnection(ScannerPortType scannerPortType, byte panelNumber, byte connectedFrom, byte connectedTo, bool isHigh)
        {
            try
            {
                this._sql = new StringBuilder("UPDATE switch_port_connections SET is_high=");
                this._sql.Append(isHigh ? "1" : "0");
                this._sql.Append(" WHERE type=");
                this._sql.Append((byte)scannerPortType);
                this._sql.Append(" AND scanner_port_num=");
                this._sql.Append(panelNumber);
                this._sql.Append(" AND connected_from=");
                this._sql.Append(connectedFrom);
                this._sql.Append(" AND connected_to=");
                this._sql.Append(connectedTo);
                if (!this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected))
                {
                    Log.Instance.WriteLine("Error updating switch port connection in the database. ", Log.Severity.Error);
                    return false;
                }
                return true;
            }
            catch (ThreadAbortException)
            {
                //swallow exception if thread is terminated
                return false;
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error updating switch port connection in the database, " + e.Message, Log.Severity.Error);
                return false;
            }
        }

        /// <summary>
        /// Sets both flags of one port_connector row at once. UpdatePortConnectorEnabled below
        /// changes is_enabled alone and leaves is_connected as it was.
        /// </summary>
        public bool UpdatePortConnector(ScannerPortType scannerPortType, byte scannerPortNum, byte panelPortNum, bool isConnected, bool isEnabled)
        {
            try
            {
                this._sql = new StringBuilder("UPDATE port_connector SET is_connected=");
                this._sql.Append(isConnected ? "1" : "0");
                this._sql.Append(", is_enabled=");
                this._sql.Append(isEnabled ? "1" : "0");
                this._sql.Append(" WHERE type=");
                this._sql.Append((byte)scannerPortType);
                this._sql.Append(" AND scanner_port_num=");
                this._sql.Append(scannerPortNum);
                this._sql.Append(" AND panel_port_num=");
                this._sql.Append(panelPortNum);
                if (!this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected))
                {
                    Log.Instance.WriteLine("Error updating port connector in the database", Log.Severity.Error);
                    return false;
                }
                return true;
            }
            catch (ThreadAbortException)
            {
                //swallow exception if thread is terminated
                return false;
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error updating port connector in the database: " + e.Message, Log.Severity.Error);
                return false;
            }
        }

        public bool UpdatePortConnectorEnabled(ScannerPortType scannerPortType, byte scannerPortNum, byte panelPortNum, bool isEnabled)
        {
            try
            {
                this._sql = new StringBuilder("UPDATE port_connector SET is_enabled=");
                this._sql.Append(isEnabled ? "1" : "0");
                this._sql.Append(" WHERE type=");
                this._sql.Append((byte)scannerPortType);
                this._sql.Append(" AND scanner_port_num=");
                this._sql.Append(scannerPortNum);
                this._sql.Append(" AND panel_port_num=");
                this._sql.Append(panelPortNum);
                if (!this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected))
                {
                    Log.Instance.WriteLine("Error updating port connector in the database", Log.Severity.Warning);
                    return false;
                }
                return true;
            }
            catch (ThreadAbortException)
            {
                //swallow exception if thread is terminated
                return false;
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error updating port connector in the database: " + e.Message, Log.Severity.Warning);
                return false;
            }
        }

        /// <summary>
        /// is_enabled is not in the insert list. UpdatePortConnector or UpdatePortConnectorEnabled
        /// set it afterwards.
        /// </summary>
        public bool AddPortConnector(ScannerPortType scannerPortType, byte scannerPortNum, byte panelPortNum, bool isConnected)
        {
            try
            {
                this._sql = new StringBuilder("INSERT INTO port_connector (type, scanner_port_num, panel_port_num, is_connected) VALUES( ");
                this._sql.Append((byte)scannerPortType);
                this._sql.Append(",");
                this._sql.Append(scannerPortNum);
                this._sql.Append(",");
                this._sql.Append(panelPortNum);
                this._sql.Append(",");
                this._sql.Append(isConnected ? "1" : "0");
                this._sql.Append(")");
                if (!this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected))
                {
                    Log.Instance.WriteLine("Error inserting new port connector into the database", Log.Severity.Error);
                    return false;
                }
                return true;
            }
            catch (ThreadAbortException)
            {
                //swallow exception if thread is terminated
                return false;
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error inserting new port connector into the database: " + e.Message, Log.Severity.Error);
                return false;
            }
        }

        /// <summary>
        /// Removes the cord identified by all four end-point numbers, and returns true only when
        /// exactly one row was deleted.
        /// </summary>
        public bool RemovePatchcord(byte ppPanelNumber, byte ppPortNumber, byte ccPanelNumber, byte ccPortNumber)
        {
            this._sql = new StringBuilder("DELETE FROM patchcord WHERE scanner_pp_port_num=");
            this._sql.Append(ppPanelNumber);
            this._sql.Append(" AND panel_pp_port_num=");
            this._sql.Append(ppPortNumber);
            this._sql.Append(" AND scanner_cc_port_num=");
            this._sql.Append(ccPanelNumber);
            this._sql.Append(" AND panel_cc_port_num=");
            this._sql.Append(ccPortNumber);
            return this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected) && this._rowsEffected == 1;
        }

        /// <summary>
        /// Overwrites the identity, version, type and port-count columns of one scanner_port row,
        /// found by type and scanner port number. The attachment, enable and p2p_scan flags keep
        /// their values. Returns true only when exactly one row changed.
        /// </summary>
        public bool SavePanel(byte type, byte panelNumber, int panelId, bool isConnected, int hwVersion, int fwVersion, int hwType, int boxType, byte panelNumOfPorts)
        {
            this._sql = new StringBuilder("UPDATE scanner_port SET panel_id=");
            this._sql.Append(panelId);
            this._sql.Append(",is_connected=");
            this._sql.Append(isConnected ? 1 : 0);
            this._sql.Append(",hardware=");
            this._sql.Append(hwVersion);
            this._sql.Append(",firmware=");
            this._sql.Append(fwVersion);
            this._sql.Append(",hw_type=");
            this._sql.Append(hwType);
            this._sql.Append(",box_type=");
            this._sql.Append(boxType);
            this._sql.Append(",panel_num_of_ports=");
            this._sql.Append(panelNumOfPorts);
            this._sql.Append(" WHERE type=");
            this._sql.Append(type);
            this._sql.Append(" AND scanner_port_num=");
            this._sql.Append(panelNumber);
            return this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected) && this._rowsEffected == 1;
        }

        /// <summary>
        /// Each SaveOutlet overload updates one outlet row, found by type, scanner port and panel
        /// port, and succeeds only when exactly one row changed. This overload writes the status as
        /// its byte value.
        /// </summary>
        public bool SaveOutlet(ScannerPortType type, byte panelNumber, byte portNumber, OutletStatus outletStatus)
        {
            this._sql = new StringBuilder("UPDATE outlet SET outlet_status=");
            this._sql.Append((byte)outletStatus);
            this._sql.Append(" WHERE type=");
            this._sql.Append((byte)type);
            this._sql.Append(" AND scanner_port_num=");
            this._sql.Append(panelNumber);
            this._sql.Append(" AND panel_port_num=");
            this._sql.Append(portNumber);
            return this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected) && this._rowsEffected == 1;
        }

        /// <summary>
        /// Sets only is_enabled. ResetScannerFromServer calls it with false to disable the outlet
        /// behind a cleared CC patch cord.
        /// </summary>
        public bool SaveOutlet(ScannerPortType type, byte panelNumber, byte portNumber, bool isEnabled)
        {
            this._sql = new StringBuilder("UPDATE outlet SET is_enabled=");
            this._sql.Append(isEnabled ? 1 : 0);
            this._sql.Append(" WHERE type=");
            this._sql.Append((byte)type);
            this._sql.Append(" AND scanner_port_num=");
            this._sql.Append(panelNumber);
            this._sql.Append(" AND panel_port_num=");
            this._sql.Append(portNumber);
            return this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected) && this._rowsEffected == 1;
        }

        public bool SaveOutlet(ScannerPortType type, byte panelNumber, byte portNumber, PoeMode poe)
        {
            this._sql = new StringBuilder("UPDATE outlet SET poe=");
            this._sql.Append((byte)poe);
            this._sql.Append(" WHERE type=");
            this._sql.Append((byte)type);
            this._sql.Append(" AND scanner_port_num=");
            this._sql.Append(panelNumber);
            this._sql.Append(" AND panel_port_num=");
            this._sql.Append(portNumber);
            return this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected) && this._rowsEffected == 1;
        }

        public bool SaveOutlet(ScannerPortType type, byte panelNumber, byte portNumber, PoeMode poe, bool isEnabled)
        {
            this._sql = new StringBuilder("UPDATE outlet SET poe=");
            this._sql.Append((byte)poe);
            this._sql.Append(",is_enabled=");
            this._sql.Append(isEnabled ? 1 : 0);
            this._sql.Append(" WHERE type=");
            this._sql.Append((byte)type);
            this._sql.Append(" AND scanner_port_num=");
            this._sql.Append(panelNumber);
            this._sql.Append(" AND panel_port_num=");
            this._sql.Append(portNumber);
            return this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected) && this._rowsEffected == 1;
        }

        /// <summary>
        /// Updates poe on the outlet rows of the whole panel in one statement, whatever their panel
        /// port numbers.
        /// </summary>
        public bool SaveOutletAllPorts(ScannerPortType type, byte panelNumber, PoeMode poe)
        {
            this._sql = new StringBuilder("UPDATE outlet SET poe=");
            this._sql.Append((byte)poe);
            this._sql.Append(" WHERE type=");
            this._sql.Append((byte)type);
            this._sql.Append(" AND scanner_port_num=");
            this._sql.Append(panelNumber);
            return this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected) && this._rowsEffected == 1;
        }

        /// <summary>
        /// Changes only is_designed on the cord matched by its four end points. ConnectPatchCord
        /// below does the same for is_connected. Each returns true only when exactly one row
        /// changed.
        /// </summary>
        public bool DesignPatchCord(byte ppPanelNumber, byte ppPortNumber, byte ccPanelNumber, byte ccPortNumber, bool isDesigned)
        {
            this._sql = new StringBuilder("UPDATE patchcord SET is_designed=");
            this._sql.Append(isDesigned ? 1 : 0);
            this._sql.Append(" WHERE scanner_pp_port_num=");
            this._sql.Append(ppPanelNumber);
            this._sql.Append(" AND panel_pp_port_num=");
            this._sql.Append(ppPortNumber);
            this._sql.Append(" AND scanner_cc_port_num=");
            this._sql.Append(ccPanelNumber);
            this._sql.Append(" AND panel_cc_port_num=");
            this._sql.Append(ccPortNumber);

            bool b = this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected) && this._rowsEffected == 1;
            return b;
        }

        public bool ConnectPatchCord(byte ppPanelNumber, byte ppPortNumber, byte ccPanelNumber, byte ccPortNumber, bool isConnected)
        {
            this._sql = new StringBuilder("UPDATE patchcord SET is_connected=");
            this._sql.Append(isConnected ? 1 : 0);
            this._sql.Append(" WHERE scanner_pp_port_num=");
            this._sql.Append(ppPanelNumber);
            this._sql.Append(" AND panel_pp_port_num=");
            this._sql.Append(ppPortNumber);
            this._sql.Append(" AND scanner_cc_port_num=");
            this._sql.Append(ccPanelNumber);
            this._sql.Append(" AND panel_cc_port_num=");
            this._sql.Append(ccPortNumber);
            bool b = this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected) && this._rowsEffected == 1;
            return b;
        }

        /// <summary>
        /// Appends the table name as given and empties the whole table in one single-statement
        /// transaction. A failure is logged at CriticalError.
        /// </summary>
        private bool DeleteAllFromTable(string tableName)
        {
            StringBuilder sql = new StringBuilder("DELETE FROM ");
            sql.Append(tableName);

            int rowsDeleted;

            if (!this.ExecuteNonQueryTransaction(sql.ToString(), out rowsDeleted))
            {
                sql = null;
                Log.Instance.WriteLine("Error deleting the " + tableName + " table", Log.Severity.CriticalError);
                return false;
            }
            sql = null;

            return true;
        }

        /// <summary>
        /// Deletes a panel's rows from the dependent tables and then its scanner_port row, each as
        /// its own committed statement, so a failure part-way leaves the earlier deletes in place.
        /// Only a failed scanner_port or panel_port_led delete ends the method with false; failures
        /// of the others are logged and ignored. Which tables are touched depends on the connect
        /// type, the hardware's scan support and, for outlets, whether the panel is copper.
        /// </summary>
        internal bool RemovePanel(ScannerPortType type, byte panelnumber, PanelHWType hwType, PanelVersion panelVersion, ConnectType connectType)
        {
            try
            {
                changeUpdatingDBState(true);
                if (connectType == ConnectType.CrossConnect)
                {
                    //remove from patchcord_port
                    if (Panel.SupportsPatchCordScan(hwType, panelVersion))
                    {
                        this.DeletePanelPatchCordPorts(type, panelnumber);
                    }
                }
                int rowsDeleted;
                if (Panel.SupportsPortUseScan(hwType, panelVersion))
                {
                    this._sql = new StringBuilder("DELETE FROM port_connector WHERE type=");
                    this._sql.Append((byte)type);
                    this._sql.Append(" AND scanner_port_num=");
                    this._sql.Append(panelnumber);

                    if (!this.ExecuteNonQueryTransaction(this._sql.ToString(), out rowsDeleted))
                    {
                        Log.Instance.WriteLine("Error deleting panel port connectors", Log.Severity.Error);
                    }
                }
                if (connectType == ConnectType.CrossConnect)
                {
                    if (Panel.SupportsPatchCordScan(hwType, panelVersion))
                    {
                        this.DeletePanelPatchcords(type, panelnumber);
                    }
                    if (type == ScannerPortType.CC)
                    {
                        this._sql = new StringBuilder("DELETE FROM switch_port_connections WHERE type=");
                        this._sql.Append((byte)type);
                        this._sql.Append(" AND scanner_port_num=");
                        this._sql.Append(panelnumber);

                        if (!this.ExecuteNonQueryTransaction(this._sql.ToString(), out rowsDeleted))
                        {
                            Log.Instance.WriteLine("Error deleting switch connection", Log.Severity.Error);
                        }
                    }
                }
                //remove from scanner ports
                this._sql = new StringBuilder("DELETE FROM scanner_port WHERE type=");
                this._sql.Append((byte)type);
                this._sql.Append(" AND scanner_port_num=");
                this._sql.Append(panelnumber);

                if (!this.ExecuteNonQueryTransaction(this._sql.ToString(), out rowsDeleted))
                {
                    Log.Instance.WriteLine("Error deleting scanner port", Log.Severity.Error);
                    return false;
                }
                this._sql = new StringBuilder("DELETE FROM panel_port_led WHERE type=");
                this._sql.Append((byte)type);
                this._sql.Append(" AND scanner_port_num=");
                this._sql.Append(panelnumber);

                if (!this.ExecuteNonQueryTransaction(this._sql.ToString(), out rowsDeleted))
                {
                    Log.Instance.WriteLine("Error deleting scanner port", Log.Severity.Error);
                    return false;
                }
                if (hwType == PanelHWType.Copper)
                {
                    this._sql = new StringBuilder("DELETE FROM outlet WHERE type=");
                    this._sql.Append((byte)type);
                    this._sql.Append(" AND scanner_port_num=");
                    this._sql.Append(panelnumber);

                    if (!this.ExecuteNonQueryTransaction(this._sql.ToString(), out rowsDeleted))
                    {
                        Log.Instance.WriteLine("Error deleting panel outlets", Log.Severity.Error);
                    }
                }

                this._sql = null;
                return true;
            }
            finally
            {
                changeUpdatingDBState(false);
            }
        }

        public void DeletePanelPatchCordPorts(ScannerPortType type, byte panelnumber)
        {
            this._sql = new StringBuilder("DELETE FROM patchcord_port WHERE type=");
            this._sql.Append((byte)type);
            this._sql.Append(" AND scanner_port_num=");
            this._sql.Append(panelnumber);

            if (!this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected))
            {
                Log.Instance.WriteLine("Error deleting panel port patchcord scan status", Log.Severity.Error);
            }
        }

        /// <summary>
        /// A PP panel's cords are found by their PP end, and any other type's by their CC end, so
        /// removing either panel drops every cord that touches it. Deleting zero rows still counts
        /// as success.
        /// </summary>
        public bool DeletePanelPatchcords(ScannerPortType type, byte panelnumber)
        {
            bool ret = true;
            if (type == ScannerPortType.PP)
            {
                this._sql = new StringBuilder("DELETE FROM patchcord WHERE scanner_pp_port_num=");
                this._sql.Append(panelnumber);

                if (!this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected))
                {
                    Log.Instance.WriteLine("Error deleting PP panel patchcords.", Log.Severity.Error);
                    ret = false;
                }

            }
            else
            {
                this._sql = new StringBuilder("DELETE FROM patchcord WHERE scanner_cc_port_num=");
                this._sql.Append(panelnumber);

                if (!this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected))
                {
                    Log.Instance.WriteLine("Error deleting CC panel patchcords.", Log.Severity.Error);
                    ret = false;
                }

            }
            return ret;
        }


        /// <summary>
        /// Inserts the scanner_port row with is_LCD_supported 0 and no is_connected value. Then,
        /// for a cross-connect panel that supports patch cord scan, it adds one patchcord_port row
        /// per port. The &amp;= keeps the loop going after a failed insert but makes the overall
        /// result false. Example: panelNumOfPorts 24 inserts ports 0 to 23, while 0 inserts none.
        /// </summary>
        public bool AddPanel(ScannerPortType type, byte panelnumber, int panelId, bool isAttached, bool isActive, ConnectType connectType, int hwVersion, int fwVersion, PanelHWType hwType, BoxType boxType, byte panelNumOfPorts)
        {
            try
            {
                changeUpdatingDBState(true);
                this._sql = new StringBuilder("INSERT INTO scanner_port (type, scanner_port_num, panel_id, is_enabled, is_attached, connect_type, hardware, firmware, hw_type, box_type, panel_num_of_ports, is_LCD_supported) VALUES (");
                this._sql.Append((byte)type);
                this._sql.Append(",");
                this._sql.Append(panelnumber);
                this._sql.Append(",");
                this._sql.Append(panelId);
                this._sql.Append(",");
                this._sql.Append(isActive ? "1" : "0");
                this._sql.Append(",");
                this._sql.Append(isAttached ? "1" : "0");
                this._sql.Append(",");
                this._sql.Append((byte)connectType);
                this._sql.Append(",");
                this._sql.Append(hwVersion);
                this._sql.Append(",");
                this._sql.Append(fwVersion);
                this._sql.Append(",");
                this._sql.Append((byte)hwType);
                this._sql.Append(",");
                this._sql.Append((byte)boxType);
                this._sql.Append(",");
                this._sql.Append(panelNumOfPorts);
                this._sql.Append(",");
                this._sql.Append("0"); //this will be added from panel messages
                this._sql.Append(")");

                bool ret = this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected) && this._rowsEffected == 1;

                //if the panel supports patch cord scan create its patchcord_port rows
                if (ret && connectType == ConnectType.CrossConnect && Panel.SupportsPatchCordScan(hwVersion, hwType, type.ToString(), panelnumber))
                {
                    for (byte portNum = 0; portNum < panelNumOfPorts; portNum++)
                    {
                        ret &= this.AddPatchcordPort(type, panelnumber, portNum);
                    }
                }
                return ret;
            }
            finally
            {
                changeUpdatingDBState(false);
            }
        }

        /// <summary>
        /// Only reports whether the statement ran; the affected-row count is not checked.
        /// </summary>
        public bool AddPatchcordPort(ScannerPortType type, byte scannerPortNum, byte panelPortNum)
        {
            this._sql = new StringBuilder("INSERT INTO patchcord_port (type, scanner_port_num, panel_port_num) VALUES(");
            this._sql.Append((byte)type);
            this._sql.Append(", ");
            this._sql.Append(scannerPortNum);
            this._sql.Append(" , ");
            this._sql.Append(panelPortNum);
            this._sql.Append(")");

            return this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected);
        }

        public bool UpdatePatchcordPort(ScannerPortType type, byte scannerPortNum, byte panelPortNum, bool isEnabled)
        {
            this._sql = new StringBuilder("UPDATE patchcord_port SET is_enabled=");
            this._sql.Append(isEnabled ? 1 : 0);
            this._sql.Append(" WHERE type=");
            this._sql.Append((byte)type);
            this._sql.Append(" AND scanner_port_num=");
            this._sql.Append(scannerPortNum);
            this._sql.Append(" AND panel_port_num=");
            this._sql.Append(panelPortNum);

            return this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected);
        }

        /// <summary>
        /// Moves a panel's stored data from scanner port oldPort to newPort of the same type. The
        /// scanner_port row already at newPort is deleted first, and the method returns false at
        /// once if there was none. Each dependent table then has its oldPort rows renumbered to
        /// newPort, some after their newPort rows are cleared. Example: moving PP panel 2 to 5
        /// deletes row (0,5), then renames (0,2) to 5 with the new panel id and is_connected=1.
        /// Each statement commits on its own.
        /// </summary>
        public bool MovePanel(ScannerPortType type, byte oldPort, byte newPort, PanelHWType hwType, PanelVersion panelVersion, int panelID)
        {

            try
            {
                changeUpdatingDBState(true);
                this._sql = new StringBuilder("DELETE FROM scanner_port WHERE scanner_port_num=");
                this._sql.Append(newPort);
                this._sql.Append(" AND type=");
                // PP is written as 0 and every other type as 1, the same values the type bit
                // column holds everywhere else.
                this._sql.Append(type == ScannerPortType.PP ? "0" : "1");
                int rowsEffected;
                ExecuteNonQueryTransaction(this._sql.ToString(), out rowsEffected);
                if (rowsEffected == 0) return false;

                if (Panel.SupportsPatchCordScan(hwType, panelVersion))
                {
                    this._sql = new StringBuilder("DELETE FROM patchcord_port WHERE scanner_port_num=");
                    this._sql.Append(newPort);
                    this._sql.Append(" AND type=");
                    this._sql.Append(type == ScannerPortType.PP ? "0" : "1");
                    if (ExecuteNonQueryTransaction(this._sql.ToString(), out rowsEffected))
                    {
                        this._sql = new StringBuilder("UPDATE patchcord_port SET scanner_port_num=");
                        this._sql.Append(newPort);
                        this._sql.Append(" WHERE scanner_port_num=");
                        this._sql.Append(oldPort);
                        this._sql.Append(" AND type=");
                        this._sql.Append(type == ScannerPortType.PP ? "0" : "1");
                        ExecuteNonQueryTransaction(this._sql.ToString(), out rowsEffected);
                    }
                }

                this._sql = new StringBuilder("UPDATE scanner_port SET scanner_port_num=");
                this._sql.Append(newPort);
                this._sql.Append(", panel_id=");
                this._sql.Append(panelID);
                this._sql.Append(", is_connected=1");
                this._sql.Append(" WHERE scanner_port_num=");
                this._sql.Append(oldPort);
                this._sql.Append(" AND type=");
                this._sql.Append(type == ScannerPortType.PP ? "0" : "1");
                ExecuteNonQueryTransaction(this._sql.ToString(), out rowsEffected);

                // Returns false when no scanner_port row existed at oldPort. The statements
                // already run above stay committed.
                if (rowsEffected == 0) return false;

                // Most important case is to update the panel number
                this._sql = new StringBuilder("UPDATE panel_port_led SET scanner_port_num=");
                this._sql.Append(newPort);
                this._sql.Append(" WHERE scanner_port_num=");
                this._sql.Append(oldPort);
                this._sql.Append(" AND type=");
                this._sql.Append(type == ScannerPortType.PP ? "0" : "1");
                ExecuteNonQueryTransaction(this._sql.ToString(), out rowsEffected);

                // Outlet rows at newPort are cleared before renaming, so the moved panel's outlets
                // are not added on top of the previous occupant's rows. Switch connections are
                // renamed in this same branch without a prior delete.
                if (Panel.SupportsOutletScan(hwType, panelVersion))
                {
                    // Delete if exists.
                    this._sql = new StringBuilder("DELETE FROM outlet WHERE scanner_port_num=");
                    this._sql.Append(newPort);
                    this._sql.Append(" AND type=");
                    this._sql.Append(type == ScannerPortType.PP ? "0" : "1");
                    ExecuteNonQueryTransaction(this._sql.ToString(), out rowsEffected);
                    // Update.
                    this._sql = new StringBuilder("UPDATE outlet SET scanner_port_num=");
                    this._sql.Append(newPort);
                    this._sql.Append(" WHERE scanner_port_num=");
                    this._sql.Append(oldPort);
                    this._sql.Append(" AND type=");
                    this._sql.Append(type == ScannerPortType.PP ? "0" : "1");
                    ExecuteNonQueryTransaction(this._sql.ToString(), out rowsEffected);

                    this._sql = new StringBuilder("UPDATE switch_port_connections SET scanner_port_num=");
                    this._sql.Append(newPort);
                    this._sql.Append(" WHERE scanner_port_num=");
                    this._sql.Append(oldPort);
                    this._sql.Append(" AND type=");
                    this._sql.Append(type == ScannerPortType.PP ? "0" : "1");
                    ExecuteNonQueryTransaction(this._sql.ToString(), out rowsEffected);
                }

                if (Panel.SupportsPortUseScan(hwType, panelVersion))
                {
                    this._sql = new StringBuilder("DELETE FROM port_connector WHERE type=");
                    this._sql.Append(type == ScannerPortType.PP ? "0" : "1");
                    this._sql.Append(" AND scanner_port_num=");
                    this._sql.Append(newPort);
                    ExecuteNonQueryTransaction(this._sql.ToString(), out rowsEffected);

                    this._sql = new StringBuilder("UPDATE port_connector SET scanner_port_num=");
                    this._sql.Append(newPort);
                    this._sql.Append(" WHERE type=");
                    this._sql.Append(type == ScannerPortType.PP ? "0" : "1");
                    this._sql.Append(" AND scanner_port_num=");
                    this._sql.Append(oldPort);

                    ExecuteNonQueryTransaction(this._sql.ToString(), out rowsEffected);
                }

                // Patch cords and work orders are renamed on the side that matches the panel type:
                // scanner_pp_port_num for PP and scanner_cc_port_num otherwise.
                if (Panel.SupportsPatchCordScan(hwType, panelVersion))
                {
                    if (type == ScannerPortType.PP)
                    {
                        this._sql = new StringBuilder("UPDATE patchcord SET scanner_pp_port_num=");
                        this._sql.Append(newPort);
                        this._sql.Append(" WHERE scanner_pp_port_num=");
                        this._sql.Append(oldPort);
                        ExecuteNonQueryTransaction(this._sql.ToString(), out rowsEffected);

                        this._sql = new StringBuilder("UPDATE patchcord_workorder SET scanner_pp_port_num=");
                        this._sql.Append(newPort);
                        this._sql.Append(" WHERE scanner_pp_port_num=");
                        this._sql.Append(oldPort);
                        ExecuteNonQueryTransaction(this._sql.ToString(), out rowsEffected);
                    }
                    else
                    {
                        this._sql = new StringBuilder("UPDATE patchcord SET scanner_cc_port_num=");
                        this._sql.Append(newPort);
                        this._sql.Append(" WHERE scanner_cc_port_num=");
                        this._sql.Append(oldPort);
                        ExecuteNonQueryTransaction(this._sql.ToString(), out rowsEffected);

                        this._sql = new StringBuilder("UPDATE patchcord_workorder SET scanner_cc_port_num=");
                        this._sql.Append(newPort);
                        this._sql.Append(" WHERE scanner_cc_port_num=");
                        this._sql.Append(oldPort);
                        ExecuteNonQueryTransaction(this._sql.ToString(), out rowsEffected);
                    }
                }
                return true;
            }
            finally
            {
                changeUpdatingDBState(false);
            }
        }

        /// <summary>
        /// A row means that port's LED is on, and this returns true only when exactly one row was
        /// inserted. DeletePortLed below removes the row and succeeds even when there was none.
        /// </summary>
        public bool AddPortLed(ScannerPortType type, byte scannerPortNum, byte panelPortNum)
        {
            this._sql = new StringBuilder("INSERT INTO panel_port_led (type, scanner_port_num, panel_port_num) VALUES(");
            this._sql.Append((byte)type);
            this._sql.Append(", ");
            this._sql.Append(scannerPortNum);
            this._sql.Append(" , ");
            this._sql.Append(panelPortNum);
            this._sql.Append(")");

            return this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected) && this._rowsEffected == 1;
        }

        public bool DeletePortLed(ScannerPortType type, byte scannerPortNum, byte panelPortNum)
        {
            this._sql = new StringBuilder("DELETE FROM panel_port_led WHERE type=");
            this._sql.Append((byte)type);
            this._sql.Append(" AND scanner_port_num=");
            this._sql.Append(scannerPortNum);
            this._sql.Append(" AND panel_port_num=");
            this._sql.Append(panelPortNum);
            return this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected);
        }

        /// <summary>
        /// Pairs with ExecuteQuery(String): closes the reader if it is still open, then closes the
        /// connection the reader kept open. A null or already closed reader is skipped, and
        /// CloseConnection returns at once on a closed connection, so a second call has no further
        /// effect.
        /// </summary>
        private void CloseReader(SqlCeDataReader reader)
        {
            if (null != reader && !reader.IsClosed)
            {
                reader.Close();
            }
            this.CloseConnection();
        }


        /// <summary>
        /// Returns true without doing anything when the connection is already open. A failed Open
        /// is logged and returns false.
        /// </summary>
        private bool OpenConnection()
        {
            if (this._conn.State == ConnectionState.Open)
            {
                return true;
            }
            try
            {
                this._conn.Open();
            }
            catch (ThreadAbortException)
            {
                //swallow exception if thread is terminated
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error openning connection to the DB: " + e.Message, Log.Severity.Error);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Returns true at once on a closed connection. Any other state goes through Close, and a
        /// failure there is logged and returns false.
        /// </summary>
        private bool CloseConnection()
        {
            if (this._conn.State == ConnectionState.Closed)
            {
                return true;
            }
            try
            {
                this._conn.Close();
            }
            catch (ThreadAbortException)
            {
                //swallow exception if thread is terminated
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error closing connection to the DB: " + e.Message, Log.Severity.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The update text is placed verbatim between SET and WHERE, so it can carry several
        /// assignments, as ActivatePanel's does. Succeeds only when exactly one scanner_port row
        /// changed.
        /// </summary>
        private bool UpdatePanel(byte type, byte panelNumber, string update)
        {
            this._sql = new StringBuilder("UPDATE scanner_port SET ");
            this._sql.Append(update);
            this._sql.Append(" WHERE type=");
            this._sql.Append(type);
            this._sql.Append(" AND scanner_port_num=");
            this._sql.Append(panelNumber);
            return this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected) && this._rowsEffected == 1;
        }


        /// <summary>
        /// Example: type 1, panel 3, active and no P2P gives UPDATE scanner_port SET is_enabled=1,
        /// p2p_scan=0 WHERE type=1 AND scanner_port_num=3.
        /// </summary>
        public bool ActivatePanel(byte type, byte panelNumber, bool isActive, bool isP2Pneeded)
        {
            return this.UpdatePanel(type, panelNumber, "is_enabled=" + (isActive ? "1" : "0")+ ", p2p_scan=" + (isP2Pneeded ? "1" : "0"));
        }

        /// <summary>
        /// Attaching sets is_attached and connect_type in two updates and deletes the panel's
        /// scanner_port_scan row. Because of &amp;=, all three statements run even if an earlier
        /// one fails, and the result is true only when all succeed; the scan-row delete succeeds
        /// even with no row. Detaching only clears is_attached and keeps connect_type.
        /// </summary>
        public bool AttachPanel(byte type, byte panelNumber, bool isAttached, ConnectType connectType)
        {
            bool ret = true;
            if (isAttached)
            {
                ret = this.UpdatePanel(type, panelNumber, "is_attached=1");
                ret &= this.UpdatePanel(type, panelNumber, "connect_type=" + (byte)connectType);

                //remove from scanner_port_scan
                this._sql = new StringBuilder("DELETE FROM scanner_port_scan WHERE type=");
                this._sql.Append(type);
                this._sql.Append(" AND scanner_port_num=");
                this._sql.Append(panelNumber);
                ret &= this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected);
            }
            else
            {
                ret = this.UpdatePanel(type, panelNumber, "is_attached=0");
            }
            return ret;
        }

        /// <summary>
        /// Clears the p2p_scan flag that ActivatePanel or AddP2PScanToOld set. Succeeds only when
        /// exactly one row changed.
        /// </summary>
        public bool PanelP2PScanComplete(byte type, byte number)
        {
            return UpdatePanel(type, number, "p2p_scan=0");
        }

        public bool ArchiveScannerReport(ScannerReport report)
        {
            changeUpdatingDBState(true);
            try
            {
                //Clean old Entries
                string sql = "DELETE FROM scanner_report_archive WHERE time_changed < DATEADD(minute, -30, GETDATE())";
                ExecuteNonQueryTransaction(sql, out _rowsEffected);

                this._sql = new StringBuilder("INSERT INTO scanner_report_archive (type, report, time_changed) VALUES('");
                // DeserializeScannerReport hands this assembly-qualified name to Type.GetType, so
                // a report type that is renamed or moved to another assembly can no longer be read
                // back.
                this._sql.Append(report.GetType().AssemblyQualifiedName.ToString());
                this._sql.Append("' , '");
                this._sql.Append(SerializeScannerReport(report).Replace("'", "''"));
                this._sql.Append("' , ");
                this._sql.Append(" @time");
                this._sql.Append(")");

                if (!this.OpenConnection())
                {
                    return false;
                }

                SqlCeCommand command = this._conn.CreateCommand();

                command.CommandText = this._sql.ToString();

                // time_changed holds report.m_time, so the 30-minute cleanup measures a row's age
                // from the report's own time, not from the moment it was archived.
                command.Parameters.Add("@time", System.Data.SqlDbType.DateTime).Value = report.m_time;

                return command.ExecuteNonQuery() > 0;
            }
            catch (ThreadAbortException)
            {
                //swallow exception if thread is terminated
                return false;
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error archiving scanner report: " + e.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                changeUpdatingDBState(false);
                this.CloseConnection();
            }
            
        }

        public bool ClearScannerReportArchive()
        {
            return this.DeleteAllFromTable("scanner_report_archive");
        }

        /// <summary>
        /// The XmlSerializer is built for the runtime type, so the fields of the derived report
        /// class are written, not only those declared on ScannerReport.
        /// </summary>
        private string SerializeScannerReport(ScannerReport report)
        {
            StringWriter stringwriter = new StringWriter();
            XmlSerializer serializer = new XmlSerializer(report.GetType());
            serializer.Serialize(stringwriter, report);
            return stringwriter.ToString();
        }

        /// <summary>
        /// Reads every archived report. Rows whose type cannot be resolved or whose XML fails to
        /// deserialize are skipped, and a read error returns whatever was collected before it.
        /// </summary>
        public List<ScannerReport> GetArchivedScannerReports()
        {
            List<ScannerReport> reports = new List<ScannerReport>();
            SqlCeDataReader reader = null;
            try
            {
                reader = this.ExecuteQuery("SELECT report, type FROM scanner_report_archive");
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        string report = reader.GetString(0);
                        string type = reader.GetString(1);
                        ScannerReport scannerReport = DeserializeScannerReport(report, type);
                        if (scannerReport != null)
                        {
                            reports.Add(scannerReport);
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error loading scanner reports arvhice: " + e.Message, Log.Severity.Error);
            }
            finally
            {
                this.CloseReader(reader);
            }
            return reports;
        }

        /// <summary>
        /// Type.GetType with an assembly-qualified name looks the type up in the named assembly. A
        /// null result means it was not found, and the row is skipped with a logged error.
        /// </summary>
        private ScannerReport DeserializeScannerReport(string xml, string type)
        {
            XmlSerializer serializer = null;
            Type reportType = Type.GetType(type);
            if (reportType == null)
            {
                Log.Instance.WriteLine("Error loading archived scanner reports: Unknown report type", Log.Severity.Error);
                return null;
            }
            serializer = new XmlSerializer(reportType);
            try
            {
                StringReader stringreader = new StringReader(xml);
                return (ScannerReport) serializer.Deserialize(stringreader);
            }
            catch (ThreadAbortException)
            {
                return null;
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error loading archived scanner reports: " + e.Message, Log.Severity.Error);
                return null;
            }
        }


        /// <summary>
        /// LoadScannerPortScanFromLastSavedState uses only the first row of this table, and
        /// AttachPanel deletes the row once the panel is attached. The row count is not checked.
        /// </summary>
        public bool AddScannerPortScan(ScannerPortType type, byte portNum)
        {
            this._sql = new StringBuilder("INSERT INTO scanner_port_scan (type, scanner_port_num) VALUES (");
            this._sql.Append((byte)type);
            this._sql.Append(", ");
            this._sql.Append(portNum);
            this._sql.Append(")");

            return this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected);
        }

        public bool RemoveScannerPortScan(ScannerPortType type, byte portNum)
        {
            this._sql = new StringBuilder("DELETE FROM scanner_port_scan WHERE type=");
            this._sql.Append((byte)type);
            this._sql.Append(" AND scanner_port_num=");
            this._sql.Append(portNum);
            return this.ExecuteNonQueryTransaction(this._sql.ToString(), out this._rowsEffected);
        }

        /// <summary>
        /// Runs only the statement at index 9 of the split creation script, the tenth piece when
        /// counted by semicolons. Adding or removing a statement before that position changes which
        /// statement runs here.
        /// </summary>
        public bool ConvertTo1_6_164()
        {
            //load creation script//remove special chars and trailing
            String[] scripts = this.LoadCreationScript();
            if (null == scripts)
            {
                return false;
            }
            return ExecuteNonQueryTransaction(scripts[9], out this._rowsEffected);
        }

        /// <summary>
        /// hardware &amp; 240 keeps bits 4 to 7, so it equals 64 exactly when those bits are 0100;
        /// for example, 0x4A (74) &amp; 240 = 64. Only enabled rows of type 1 are set.
        /// </summary>
        private bool AddP2PScanToOld()
        {
            string portScanSql = "UPDATE scanner_port SET p2p_scan=1 WHERE type=1 AND is_enabled=1 AND hardware & 240 = 64";
            if (ExecuteNonQueryTransaction(portScanSql, out _rowsEffected))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same masking with 32, which matches when bits 4 to 7 are 0010: hardware 0x23 (35) gives
        /// 35 &amp; 240 = 32, and such rows get hw_type 1.
        /// </summary>
        private bool AddHwTypeToOld()
        {
            string portScanSql = "UPDATE scanner_port SET hw_type=1 WHERE hardware & 240 = 32";
            if (ExecuteNonQueryTransaction(portScanSql, out _rowsEffected))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each step runs only if the previous one succeeded, and each commits on its own, so a
        /// failure part-way leaves the earlier schema changes applied. p2p_scan is added before
        /// AddP2PScanToOld runs, because that update writes the new column. After
        /// switch_port_connections is dropped, the statement at index 10 of the creation script
        /// runs.
        /// </summary>
        public bool ConvertTo1_7_001()
        {
            string sql = "ALTER TABLE scanner_port ADD p2p_scan bit NOT NULL DEFAULT 0";
            if (ExecuteNonQueryTransaction(sql, out _rowsEffected))
            {
                sql = "ALTER TABLE scanner_port DROP COLUMN poe";
                if (ExecuteNonQueryTransaction(sql, out _rowsEffected))
                {
                    sql = "ALTER TABLE scanner_port DROP COLUMN false_scan";
                    if (ExecuteNonQueryTransaction(sql, out _rowsEffected) && AddP2PScanToOld())
                    {
                        sql = "DROP TABLE switch_port_connections";
                        if (ExecuteNonQueryTransaction(sql, out _rowsEffected))
                        {
                            //load creation script//remove special chars and trailing
                            String[] scripts = this.LoadCreationScript();
                            if (null == scripts)
                            {
                                return false;
                            }
                            return ExecuteNonQueryTransaction(scripts[10], out _rowsEffected);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// hw_type must exist before AddHwTypeToOld writes it. Existing rows take
        /// panel_num_of_ports 24 and is_LCD_supported 0 from the NOT NULL column defaults.
        /// </summary>
        public bool ConvertTo2_3Or1_9()
        {
            string sql = "ALTER TABLE scanner_port ADD hw_type tinyint NOT NULL DEFAULT 0";
            if (ExecuteNonQueryTransaction(sql, out _rowsEffected) && AddHwTypeToOld())
            {
                sql = "ALTER TABLE scanner_port ADD panel_num_of_ports tinyint NOT NULL DEFAULT 24";
                if (ExecuteNonQueryTransaction(sql, out _rowsEffected))
                {
                    sql = "ALTER TABLE scanner_port ADD is_LCD_supported bit NOT NULL DEFAULT 0";
                    return ExecuteNonQueryTransaction(sql, out _rowsEffected);
                }
            }
            return false;
        }

        /// <param name="oldVersion">-1 in case of install - but cnf table doesn't exist</param>
        private bool IsDowngrade(int oldVersion, int newVersion)
        {
            // last byte ignore - build version no need to upgrade
            int oldMajorMinor = oldVersion >> 8;
            // Example: 0x020305 and 0x020301 both shift to 0x0203, so a step down in the last byte
            // alone is not a downgrade; going from 0x020305 to 0x020100 compares 0x0203 with
            // 0x0201 and is one. An oldVersion of -1 shifts to -1, which is never greater than a
            // non-negative new value.
            int newMajorMinor = newVersion >> 8;
            if (newMajorMinor < oldMajorMinor)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Upgrades the schema from oldVersion to newVersion in place. Returns true when nothing
        /// needs doing or every needed step succeeded. reports is set to a new empty list first, so
        /// the out parameter is assigned on every path. Any exception is logged and gives false,
        /// and the updating flag is cleared in finally.
        /// </summary>
        public bool ConvertDatabase(int oldVersion, int newVersion, ScannerProxy scanner, out List<ScannerReport> reports)
        {
            reports = new List<ScannerReport>();
            try
            {
                changeUpdatingDBState(true);

                // A zero on either side skips the downgrade check. IsDowngrade ignores the last
                // byte (build) of each version.
                if (newVersion != 0 && oldVersion != 0 && IsDowngrade(oldVersion, newVersion))
                {
                    Log.Instance.WriteLine("Downgrade from newer version may cause DB corruptions. It is recommended to perform Quick New Installation on scanner.", Log.Severity.Info);
                    return false;
                }

                // Equal versions end here with true. So does an older newVersion that the
                // downgrade check let through, such as one differing only in the last byte, and so
                // does a newVersion of 0.
                if (oldVersion >= newVersion) return true; //no need to convert, current newer version

                // Databases older than 1.6.163, including an oldVersion of 0 or -1 with a nonzero
                // newVersion, cannot be converted and return false.
                if (oldVersion < GeneralParams.GenerateVersionNumber(1, 6, 163))
                {
                    Log.Instance.WriteLine("Invalid DB conversion", Log.Severity.Warning);
                    return false;
                }
                // Each upgrade step is gated on its own, so a jump across several versions runs
                // every step in between, in ascending order. The 1.9.x and 2.3.x steps add the same
                // columns, so a 1.9.x database has them and takes no 2.3.x step. Each step commits
                // on its own, so a failure stops the chain with the earlier steps already applied.
                if (oldVersion == GeneralParams.GenerateVersionNumber(1, 6, 163) && newVersion >= GeneralParams.GenerateVersionNumber(1, 6, 164))
                {
                    Log.Instance.WriteLine("Converting DB from version 163 to version 164", Log.Severity.Info);
                    if (!ConvertTo1_6_164()) return false;
                }
                if (oldVersion < GeneralParams.GenerateVersionNumber(1, 7, 1) && newVersion >= GeneralParams.GenerateVersionNumber(1, 7, 1))
                {
                    Log.Instance.WriteLine("Converting DB to version 1.7.x", Log.Severity.Info);
                    if (!ConvertTo1_7_001()) return false;
                }
                if (oldVersion < GeneralParams.GenerateVersionNumber(1, 9, 1) && newVersion >= GeneralParams.GenerateVersionNumber(1, 9, 1))
                {
                    Log.Instance.WriteLine("Converting DB to version 1.9.x", Log.Severity.Info);
                    if (!ConvertTo2_3Or1_9()) return false;
                }
                if (oldVersion >= GeneralParams.GenerateVersionNumber(2, 0, 0) && oldVersion < GeneralParams.GenerateVersionNumber(2, 3, 1) && newVersion >= GeneralParams.GenerateVersionNumber(2, 3, 1))
                {
                    Log.Instance.WriteLine("Converting DB to version 2.3.x", Log.Severity.Info);
                    if (!ConvertTo2_3Or1_9()) return false;
                }
            }
            catch (Exception)
            {
                Log.Instance.WriteLine("Invalid DB conversion", Log.Severity.Warning);
                return false;
            }
            finally
            {
                changeUpdatingDBState(false);
            }
            return true;
        }
        #endregion
    }
}
