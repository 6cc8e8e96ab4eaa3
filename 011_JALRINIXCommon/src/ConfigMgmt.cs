/*
 * Finds a SQL Server instance, writes it as the data source into the connection-string config file
 * next to the assembly, and loads the resulting connection string into Fixwerte.
 * FindDBAndSetConnStrFromFile is the entry point: it reads the config first and only falls back to
 * discovery when no usable connection string is there. Discovery chooses one instance and hands it
 * to SetDBToConfigFile, and then the file is read again. ListSQLs only reports the instances it
 * discovers. Results are reported as German status text rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Principal;
using System.Security.AccessControl;
using System.IO;
using System.Xml;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Net.Sockets;
using System.Data.SqlClient;

namespace JALRINIX.Common
{
    public static class ConfigMgmt
    {
        public static string FindSQLAndCreateConfigFile(ILogger logger)
        {
            try
            {
                List<SQLUtils.SQLInstance> lstInstance;

                // In server mode no discovery runs; the local machine "." with the fixed instance
                // name is taken directly.
                if (Fixwerte.IsServerMode())
                {
                    lstInstance = new List<SQLUtils.SQLInstance>();
                    lstInstance.Add(new SQLUtils.SQLInstance() { ServerName = ".", InstanceName = Fixwerte.SQL_INSTANCE });
                }
                else
                {
                    // Discovered instances are kept only if their instance name equals
                    // Fixwerte.SQL_INSTANCE, so finding none leads to the "not found" branch.
                    lstInstance = SQLUtils.GetInstances(logger);
                    // Nach interner Instanz filtern
                    lstInstance = lstInstance.Where(n => n.InstanceName == Fixwerte.SQL_INSTANCE).ToList();
                }

                if (lstInstance.Count > 0)
                {
                    // The ordering puts names containing "server" (in any case) first, then this
                    // machine's own name, then the rest alphabetically. For example, "PC1", "ZZ"
                    // and "SRV-SERVER" on machine ZZ give SRV-SERVER, ZZ, PC1.
                    lstInstance = lstInstance.OrderByDescending(n => n.ServerName.ToLower().Contains("server")).ThenByDescending(n => n.ServerName.ToLower() == Environment.MachineName.ToLower()).ThenBy(n => n.ServerName).ToList();
                    StringBuilder sb = new StringBuilder();
                    lstInstance.ForEach(n => sb.AppendLine(n.ServerName + "\\" + n.InstanceName));
                    logger?.LogInformation("Ergebnis der Datenbankerkennung: \r\n" + sb.ToString().TrimEnd('\r', '\n'));

                    // Only the first entry after ordering is used; the logged list shows the
                    // alternatives that were passed over.
                    var fsi = lstInstance.First();
                    logger?.LogInformation("Verwende: " + fsi.ServerName + "\\" + fsi.InstanceName);
                    // Non-local names become "server\instance". The trailing backslash is trimmed
                    // when the instance name is empty, so "SRV" with "" gives "SRV".
                    string serverInstance;
                    // Local names use a named pipe address, e.g. ".", "JALRINIX" gives
                    // np:\\.\pipe\MSSQL$JALRINIX\sql\query.
                    if (fsi.ServerName == "." || fsi.ServerName == "localhost" || fsi.ServerName == "(local)")
                        serverInstance = @"np:\\" + fsi.ServerName + @"\pipe\MSSQL$" + fsi.InstanceName + @"\sql\query";
                    else
                        serverInstance = (fsi.ServerName + "\\" + fsi.InstanceName).TrimEnd('\\');

                    // Mit den übergebenen serverInstance die Konfig-Datei setzen
                    var strConfigPath = SetDBToConfigFile(serverInstance, logger);

                    // This message is also the return value that FindDBAndSetConnStrFromFile
                    // passes on to its caller.
                    string lret = $"Config-File ({strConfigPath}) geändert, Server=\"{serverInstance}\"";
                    logger?.LogInformation(lret);
                    return lret;
                }
                else
                {
                    string lret = "Keinen SQL Server gefunden!";
                    logger?.LogInformation(lret);
                    return lret;
                }
            }
            catch (Exception ex)
            {
                // Failures from discovery, copying or rewriting the config file end here and
                // become the returned text, so the caller receives no exception.
                logger?.LogError(ex, "Fehler bei der Datenbankerkennung");
                return "Fehler beim Setzen der Konfig-Datei:\r\n" + ex.ToString();
            }
        }

        /// <summary>
        /// Unlike FindSQLAndCreateConfigFile, this lists every discovered instance without
        /// filtering, one per line with a trailing CRLF. A default instance appears without a
        /// backslash.
        /// </summary>
        public static string ListSQLs(ILogger logger)
        {
            try
            {
                List<SQLUtils.SQLInstance> lstInstance = SQLUtils.GetInstances(logger);

                if (lstInstance.Count > 0)
                {
                    string retVal = "";
                    foreach (var node in lstInstance)
                    {
                        retVal = retVal + (node.ServerName + "\\" + node.InstanceName).TrimEnd('\\') + "\r\n";
                    }
                    return retVal;
                }
                else
                {
                    return "Keinen SQL Server gefunden!";
                }
            }
            catch (Exception ex)
            {
                return "Fehler beim Auflisten der SQL-Server:\r\n" + ex.ToString();
            }
        }

        public static string FindDBAndSetConnStrFromFile(ILogger logger = null)
        {
            // An existing config file with a usable entry takes precedence, so discovery never
            // overwrites a working configuration.
            var connStr = FindDBFromConfigFile();
            if (connStr != null)
            {
                logger?.LogInformation("Datenbank aus Config-File ermittelt!");
                Fixwerte.SetConnStr(connStr);
                return "OK";
            }
            else
            {
                logger?.LogInformation("Es konnte keine Datenbank aus dem Config-File ermittelt werden!");
                // Konfig-Datei neu suchen bzw. anlegen
                var ret = FindSQLAndCreateConfigFile(logger);
                // The file is read again because FindSQLAndCreateConfigFile returns only a
                // message. If discovery failed, the file still lacks a usable value and the
                // connection string stays unset.
                connStr = FindDBFromConfigFile();
                if (connStr != null)
                {
                    Fixwerte.SetConnStr(connStr);
                    logger?.LogInformation("Es konnte eine Datenbank ermittelt werden!");
                }
                else
                {
                    logger?.LogInformation("Es konnte keine Datenbank ermittelt werden!");
                }
                // This returns the discovery message rather than "OK", even when a connection
                // string could be set afterwards.
                return ret;
            }            
        }

        /// <summary>
        /// Returns the connectionString of the first &lt;add&gt; element that has a name attribute
        /// and whose value does not contain "DEFAULTSERVER". It returns null when the file is
        /// missing, cannot be parsed or holds no such entry, because all errors are swallowed.
        /// </summary>
        private static string FindDBFromConfigFile()
        {
            try
            {
                string strConfigPath = System.IO.Path.Combine(Fixwerte.GetAssemblyPath(), Fixwerte.DATASERVICE_DB_CONFIG);
                if (File.Exists(strConfigPath))
                {
                    string strConfigContent = null;
                    using (StreamReader swConfigFile = new StreamReader(strConfigPath))
                    {
                        strConfigContent = swConfigFile.ReadToEnd();
                    }

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(strConfigContent);

                    foreach (XmlNode xmlCS in xmlDoc.GetElementsByTagName("add").OfType<XmlNode>().ToList())
                    {
                        if (xmlCS.Attributes.GetNamedItem("name") != null)
                        {
                            var xmlAttrCS = xmlCS.Attributes.GetNamedItem("connectionString");
                            if(xmlAttrCS != null)
                            {
                                var value = xmlAttrCS.Value;
                                if(value != null)
                                {
                                    // A value still containing "DEFAULTSERVER" counts as not
                                    // configured, so the caller goes on to discovery.
                                    if(!value.Contains("DEFAULTSERVER"))
                                    {
                                        return value;
                                    }
                                }
                            }                            
                        }
                    }
                }
            }
            catch
            {
                // oben geht verschiedenes "schief"
            }
            return null;
        }

        /// <returns>Pfad der verwendeten Config-Datei</returns>
        private static string SetDBToConfigFile(string serverInstance, ILogger logger)
        {
            // Points every named connection string in the config file at serverInstance and
            // returns the file's path. If the file does not exist yet, the default config is used
            // as the template.
            bool bCopied = false;
            string strConfigPath = System.IO.Path.Combine(Fixwerte.GetAssemblyPath(), Fixwerte.DATASERVICE_DB_CONFIG);
            string strDefaultConfigPath = System.IO.Path.Combine(Fixwerte.GetAssemblyPath(), Fixwerte.DATASERVICE_DB_DEFAULT_CONFIG);
            // The default file is copied only when no config exists, so an existing config is
            // never replaced by the default.
            if (!File.Exists(strConfigPath) && File.Exists(strDefaultConfigPath))
            {
                File.Copy(strDefaultConfigPath, strConfigPath);
                bCopied = true;
            }
            // With neither file present, FileNotFoundException is thrown;
            // FindSQLAndCreateConfigFile turns it into its error text.
            if(!File.Exists(strConfigPath))
            {
                throw new FileNotFoundException("Es wurde keine Konfigurationsdatei '" + strConfigPath + "' und keine Standard-Konfigurationsdatei '" + strDefaultConfigPath + "' gefunden!");
            }
            string strConfigContent = null;
            using (StreamReader swConfigFile = new StreamReader(strConfigPath))
            {
                strConfigContent = swConfigFile.ReadToEnd();
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(strConfigContent);
            
            // Every named <add> element gets only its DataSource replaced.
            // SqlConnectionStringBuilder keeps the other keywords but re-serializes the whole
            // string. An unparsable value throws here, before anything is saved.
            foreach (XmlNode xmlCS in xmlDoc.GetElementsByTagName("add").OfType<XmlNode>().ToList())
            {
                if (xmlCS.Attributes.GetNamedItem("name") != null)
                {
                    var xmlAttrCS = xmlCS.Attributes.GetNamedItem("connectionString");
                    if (xmlAttrCS != null)
                    {
                        var sbuilder = new SqlConnectionStringBuilder(xmlAttrCS.Value);
                        
                        sbuilder.DataSource = serverInstance;
                        xmlAttrCS.Value = sbuilder.ToString();
                    }
                }
            }
                        
            // The file is written only after all entries are updated, so a failure in the loop
            // leaves its content as it was, apart from a default file that was already copied.
            xmlDoc.Save(strConfigPath);
            logger?.LogInformation($"Konfigurationsdatei geändert. serverInstance: {serverInstance} bCopied: {bCopied}");

            return strConfigPath;
        }        
    }
}
