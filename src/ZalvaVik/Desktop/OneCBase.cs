/*
 * Reads the 1C platform's infobase lists from the user's roaming profile and models each entry as
 * a name plus a connection string. GetInstalledBases reads the 8.1 list and the 8.2/8.3 list
 * through GetBasesList, which parses their bracketed sections. IsServer, IsWeb and
 * ConnectionString inspect the stored connection string, and GetServerAndDataBase pulls the quoted
 * server and base names out of it. Two entries are equal when their connection strings match.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;

namespace Alnotor.ZalvaVik.Desktop
{
    public class OneCBase
    {
        string name;
        string path;

        public string Name
        {
            get { return name; }
        }
        public string Path
        {
            get { return path; }
        }

        /// <summary>
        /// The prefix test ignores case, so "Srvr=..." and "srvr=..." both count.
        /// </summary>
        public bool IsServer
        {
            get
            {
                if (path == null)
                    return false;

                if (path.ToLower().StartsWith("srvr="))
                    return true;

                return false;
            }
        }

        public bool IsWeb
        {
            get
            {
                if (path == null)
                    return false;

                if (path.ToLower().StartsWith("ws="))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Takes quoted values from the path. A server path yields the first two, so
        /// Srvr="host";Ref="shop"; gives host and shop. Any other path yields its first quoted
        /// value as dataBase, so File="C:\Bases\Shop"; gives C:\Bases\Shop with an empty server.
        /// Missing quotes give two empty strings.
        /// </summary>
        public static void GetServerAndDataBase(string path, out string server, out string dataBase)
        {
            if (string.IsNullOrEmpty(path))
            {
                server = "";
                dataBase = "";
                return;
            }
            
            int nStart = path.IndexOf('"');
            int nEnd = -1;

            if (nStart >= 0)
            {
                nStart++;
                nEnd = path.IndexOf('"', nStart);
                if (nEnd >= 0)
                {
                    if(!path.ToLower().StartsWith("srvr="))
                    {
                        server = "";
                        dataBase = path.Substring(nStart, nEnd - nStart);
                        return;
                    }

                    string tmpServer = path.Substring(nStart, nEnd - nStart);

                    // The search for the second value starts just past the first value's closing
                    // quote.
                    nEnd++;
                    nStart = path.IndexOf('"', nEnd);
                    if (nStart >= 0)
                    {
                        nStart++;
                        nEnd = path.IndexOf('"', nStart);
                        if (nEnd >= 0)
                        {
                            string tmpDataBase = path.Substring(nStart, nEnd - nStart);
                            server = tmpServer;
                            dataBase = tmpDataBase;
                            return;
                        }
                    }
                }
            }
            server = "";
            dataBase = "";
        }

        /// <summary>
        /// For a non-server base this is the first quoted value, such as the File= folder. For a
        /// server base it is host\base, or empty if either part is missing.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                string server = "";
                string dataBase = "";
                GetServerAndDataBase(path, out server, out dataBase);
                if (!IsServer)
                    return dataBase;

                if (!string.IsNullOrEmpty(server) && !string.IsNullOrEmpty(dataBase))
                    return server + @"\" + dataBase;

                return "";
            }
        }

        public string OneCVersion { get; set; }


        public OneCBase(string strName, string strPath)
        {
            this.name = strName;
            this.path = strPath;
        }

        public override string ToString()
        {
            return String.Format("({0}) {1}", OneCVersion, name);
        }

        /// <summary>
        /// Only the connection string is compared, so two entries with different names but the same
        /// path are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is OneCBase))
                return false;

            if (this.path == ((OneCBase)obj).path)
                return true;

            return false;
        }

        /// <summary>
        /// Matches Equals by hashing only the path, which must not be null here.
        /// </summary>
        public override int GetHashCode()
        {
 	         return this.path.GetHashCode(); 
        }
        /// <summary>
        /// Возвращает установленные базы 1С
        /// </summary>
        public static List<OneCBase> GetInstalledBases(bool with81 = true)
        {
            // The 8.1 list comes first and the 8.2/8.3 list is appended, so an entry listed in
            // both appears twice. A file that fails to read adds no entries but does not stop the
            // other file from being read.
            string strRoaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            string strBasesFile = System.IO.Path.Combine(strRoaming, @"1C\1Cv81\ibases.v8i");

            List<OneCBase> lstArBases = null;
            if (with81 && System.IO.File.Exists(strBasesFile))
            {
                try
                {
                    lstArBases = GetBasesList(strBasesFile, "8.1");
                }
                catch
                {
                }
            }
            if (lstArBases == null)
                lstArBases = new List<OneCBase>();

            strBasesFile = System.IO.Path.Combine(strRoaming, @"1C\1CEStart\ibases.v8i");
            if (System.IO.File.Exists(strBasesFile))
            {
                try
                {
                    List<OneCBase> lst85 = GetBasesList(strBasesFile, "8.2/8.3");
                    lstArBases.AddRange(lst85);
                }
                catch
                {
                }

            }

            return lstArBases;
        }

        /// <summary>
        /// Parses the file line by line. "[Name]" starts a base and resets the version to defOneC,
        /// "Version=" sets the version of the current base whether it comes before or after
        /// "Connect=", and each "Connect=" line adds a base under the last name. Example: [Shop],
        /// Connect=File="C:\Shop";, Version=8.3 gives Shop with version 8.3. Other lines are
        /// ignored; matching is case-sensitive and expects no leading spaces.
        /// </summary>
        private static List<OneCBase> GetBasesList(string strBasesFile, string defOneC)
        {
            List<OneCBase> lstArBases = new List<OneCBase>();

            string baseName = null;
            OneCBase lastBase = null;
            string oneCVersion = defOneC;

            int nStart = 0, nEnd = 0;
            using (TextReader objReader = System.IO.File.OpenText(strBasesFile))
            {
                string strLine;
                while ((strLine = objReader.ReadLine()) != null)
                {
                    if (strLine.StartsWith("["))
                    {
                        nStart = 1;
                        nEnd = strLine.IndexOf(']', nStart);
                        // A header without ']' keeps the previous name.
                        if (nEnd > 0)
                            baseName = strLine.Substring(nStart, nEnd - nStart);
                        lastBase = null;
                        oneCVersion = defOneC;
                    }
                    else if (strLine.StartsWith("Version="))
                    {
                        // "Version=" and "Connect=" are both eight characters long, so
                        // Substring(8) takes the value after the equals sign.
                        string ver = strLine.Substring(8).Trim();
                        if (!string.IsNullOrEmpty(ver))
                        {
                            oneCVersion = ver;
                            if (lastBase != null)
                                lastBase.OneCVersion = oneCVersion;
                        }
                    }
                    else if (strLine.StartsWith("Connect="))
                    {
                        lastBase = new OneCBase(baseName, strLine.Substring(8));
                        lastBase.OneCVersion = oneCVersion;
                        lstArBases.Add(lastBase);
                    }
                }
            }

            return lstArBases;
        }

    }
}
