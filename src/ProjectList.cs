/*
 * Root object of the download config, with one project list per protocol kind. SetConfigFile
 * records where the config lives and, after a load, refills file lengths from disk.
 * AdjustSelecteds reapplies the per-file selection rules across every project.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvaRo
{
    // 下载项目列表，即下载配置文件的内容
    internal class ProjectList
    {
        /// <summary>
        /// With NullValueHandling.Ignore, a null list is left out when writing, and a null in the
        /// file leaves the initial empty list, so the ForEach loops below do not meet null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<UartProjectInfo> UartProjects { get; set; } = new List<UartProjectInfo>();

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<TftpNorProjectInfo> TftpNorProjects { get; set; } = new List<TftpNorProjectInfo>();

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<TftpNandProjectInfo> TftpNandProjects { get; set; } = new List<TftpNandProjectInfo>();

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<TftpEmmcProjectInfo> TftpEmmcProjects { get; set; } = new List<TftpEmmcProjectInfo>();

        // 配置文件名
        [JsonIgnore]
        public string ConfigFileName { get; private set; }

        // 记录配置文件；刚读入时文件长度不在配置中，从磁盘更新
        public void SetConfigFile(string configFileName, bool loaded)
        {
            this.ConfigFileName = configFileName;
            // When loaded is false, only the name is recorded and lengths are left as they are.
            if (loaded)
            {
                this.UartProjects.ForEach(project => project.RefreshFileLengths());
                this.TftpNorProjects.ForEach(project => project.RefreshFileLengths());
                this.TftpNandProjects.ForEach(project => project.RefreshFileLengths());
                this.TftpEmmcProjects.ForEach(project => project.RefreshFileLengths());
            }
        }

        // 调整所有文件的选择状态
        public void AdjustSelecteds()
        {
            // Going through Files pushes each project's StartAddressLength into its files before
            // AdjustSelected checks their start addresses.
            this.UartProjects.ForEach(project => project.Files.ForEach(file => file.AdjustSelected()));
            this.TftpNorProjects.ForEach(project => project.Files.ForEach(file => file.AdjustSelected()));
            this.TftpNandProjects.ForEach(project => project.Files.ForEach(file => file.AdjustSelected()));
            this.TftpEmmcProjects.ForEach(project => project.Files.ForEach(file => file.AdjustSelected()));
        }
    }
}
