/*
 * Loads and saves a JSON project list, and reads a file in chunks into a WorkBuffer. Loading
 * returns null for an empty name, an unloadable file or a list with no projects of any kind. The
 * instance part needs Open before Read, and Dispose closes the stream and resets the frame count.
 * Failures are logged and reported as null, false or -1, not thrown.
 */
using System;
using SystemCore;
using System.IO;

namespace GarvaRo
{
    class FileReader : IDisposable
    {
        #region Methods
        public static ProjectList LoadProjectList(string configFileName)
        {
            if (String.IsNullOrEmpty(configFileName))
            {
                CLog.Error("Invalid config file name for loading projects.");
                return null;
            }

            ProjectList projectList = CJson.Load<ProjectList>(configFileName);
            if (projectList == null)
            {
                CLog.Error("The config file {0} does not exist.", configFileName);
                return null;
            }
            // The list is rejected only if all four categories are empty, so one UART project
            // alone is enough to load.
            if (projectList.UartProjects.Count < 1 && 
                projectList.TftpNorProjects.Count < 1 &&
                projectList.TftpNandProjects.Count < 1 &&
                projectList.TftpEmmcProjects.Count < 1)
            {
                CLog.Error("No projects in the config file {0}.", configFileName);
                return null;
            }
            // Passes true here, while saving passes false.
            projectList.SetConfigFile(configFileName, true);
            projectList.AdjustSelecteds();
            return projectList;
        }

        public static bool SaveProjectList(string configFileName, ProjectList projectList)
        {
            if (String.IsNullOrEmpty(configFileName))
            {
                CLog.Error("Invalid config file name for saving projects.");
                return false;
            }

            if (projectList == null)
            {
                CLog.Error("Invalid projectList for saving projects.");
                return false;
            }

            projectList.SetConfigFile(configFileName, false);
            return CJson.Save<ProjectList>(configFileName, projectList, Newtonsoft.Json.Formatting.Indented);
       }
        #endregion

        #region Method implementation
        /// <summary>
        /// Returns false instead of throwing when the path cannot be opened for reading.
        /// </summary>
        public bool Open(String fileName)
        {
            // Closes any stream left open by an earlier Open and restarts the frame count from
            // zero.
            Dispose();

            try
            {
                fileStream = new FileStream(CFile.GetFullPath(fileName), FileMode.Open, FileAccess.Read, FileShare.Read);
                CLog.Info("Open file successfully: {0}.", fileName);
                return true;
            }
            catch (Exception e)
            {
                CLog.Error("Open file failed: {0}.", e, fileName);
                return false;
            }
        }

        public int Read(WorkBuffer workBuffer, int maxLength)
        {
            try
            {
                // Counts every call, including failed ones, so the logged frame number matches the
                // call order.
                ++frameNumber;
                int len = fileStream.Read(workBuffer.Buffer, workBuffer.Index, maxLength);
                // A result of 0 means end of file and still takes this branch, so callers should
                // stop reading on 0.
                if (len >= 0)
                {
                    // Length grows by the bytes read, e.g. 10 plus a 4-byte read gives 14, while
                    // the bytes land at Index.
                    workBuffer.Length += len;
                    CLog.Trace("Read file successfully: {0} bytes of {1} frame.", len, frameNumber);
                }
                else
                {
                    CLog.Error("Read file failed: {0} bytes of {1} frame.", len, frameNumber);
                }
                return len;
            }
            catch(Exception e)
            {
                // Also reached if Read is called without a successful Open.
                CLog.Error("Read file failed: {0} frame.", e, frameNumber);
                return -1;
            }
        }

        public void Dispose()
        {
            frameNumber = 0;
            if (fileStream == null)
            {
                return;
            }
            // The name is captured before Close so both log messages can use it, and Dispose runs
            // in its own try so a failed Close still reaches it.
            string fileName = String.Empty;
            try
            {
                fileName = fileStream.Name;
                fileStream.Close();
                CLog.Info("Close file successfully: {0}.", fileName);
            }
            catch (Exception e)
            {
                CLog.Error("Close file failed: {0}.", e, fileName);
            }
            try
            {
                fileStream.Dispose();
                CLog.Info("Dispose file successfully: {0}.", fileName);
            }
            catch (Exception e)
            {
                CLog.Error("Dispose file failed: {0}.", e, fileName);
            }
        }
        #endregion

        #region Variable declaration
        private FileStream fileStream = null;
        private uint frameNumber = 0;
        #endregion
    }
}
