/*
 * Loads key/value settings from a fixed text file into the shared static ConfigList table.
 * ConfigReadFile first makes sure the folder exists and returns false at once if the file is
 * absent, leaving any previously loaded entries untouched. Otherwise it empties or creates the
 * table and reads the file line by line, keeping only lines that contain the "|#|" separator. It
 * returns true only when at least one entry was stored.
 */
using System;
using System.IO;
using System.Collections;
using System.Net.Mail;
using System.Data.OleDb;


namespace GlobalData
{
    public class ClsConfig
    {
        /// <summary>
        /// Shared by every caller and filled only by ConfigReadFile; keys are stored upper-cased
        /// and trimmed, so lookups must use upper-case keys.
        /// </summary>
        public static Hashtable ConfigList;
        

        public static bool ConfigReadFile()
        {
            string[] sep = new string[] { "|#|" };
            string foldername = "C:\\BelmeRix";
            string filename = "advrxconfig.txt";
            string test="";
            filename=foldername + "\\" + filename;
                          if(!Directory.Exists(foldername))
                              Directory.CreateDirectory(foldername);

                          if (!System.IO.File.Exists(filename))
                              return false;

                          // Clearing an existing table on reload means settings deleted from the
                          // file do not linger; this runs only after the file is known to exist.
                          if (ConfigList == null)
                              ConfigList = new Hashtable();
                          else
                              ConfigList.Clear();

                      FileStream fs = null;
                      StreamReader sr;
                      try
                      {
                          fs = new FileStream(filename,
                                    FileMode.OpenOrCreate, FileAccess.Read);
                          sr = new StreamReader(fs);
                          using (sr = new StreamReader(filename))
                          {

                              while (sr.Peek() >= 0)
                              {
                                  test = sr.ReadLine();
                                  if (test.ToUpper().Trim().Contains("|#|"))
                                  {
                                      if (test.Trim() == "")
                                          continue;
                                      // Example: "Server |#| db01 " splits into "Server " and "
                                      // db01 ", stored as key "SERVER" with value "db01"; any
                                      // segments after the second are ignored.
                                      string[] strarr = test.Split(sep, StringSplitOptions.None);

                                      if (strarr.Length < 2)
                                          continue ;

                                      // Lines with a blank key or blank value are skipped; a later
                                      // line with the same key overwrites the earlier value.
                                      if (strarr[0].Trim() != "" && strarr[1].Trim() != "")
                                      {
                                          ConfigList[strarr[0].ToUpper().Trim()] = strarr[1].Trim();
                                      }

                                  }
                              }
                          }
                          fs.Close();
                      }
                      finally
                      {
                          if (fs != null)
                              fs.Close();
                          fs = null;
                          sr = null;
                     
                      }

                      // A file that exists but holds no usable line also yields false.
                      if (ConfigList.Count > 0)
                          return true;
                      else
                          return false;
        }
    }
}
