/*
 * Loads, saves and validates project lists: the default config, configs that must be refused, a
 * save and reload round trip, and the checks on file lengths, start addresses and PDL/SDL
 * selection. All tests in this assembly run one at a time, which the shared Settings.Default and
 * fixed config paths need.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarvaRo.Tests
{
    public class ProjectListTests : TestFolder
    {
        [Fact]
        public void LoadsTheDefaultConfigBesideTheProgram()
        {
            ProjectList projectList = FileReader.LoadProjectList("\\Config\\DownloadConfig.json");

            // The list keeps the file name it was loaded from, exactly as given.
            Assert.Equal("\\Config\\DownloadConfig.json", projectList.ConfigFileName);
            UartProjectInfo uart = projectList.UartProjects.Single();
            Assert.Equal(new[] { "PDL", "SDL", "IMG" }, uart.Files.Select(file => file.FileType));
            Assert.Single(projectList.TftpNorProjects.Single().Files);
            Assert.Single(projectList.TftpNandProjects.Single().Files);
            Assert.Single(projectList.TftpEmmcProjects.Single().Files);
            // The example files need not exist: PDL and SDL rows without a file are not selected.
            Assert.All(uart.Files.Where(file => file.IsPdlOrSdl), file => Assert.False(file.Selected));
        }

        [Fact]
        public void RefusesAConfigWithNoProjectsOrNoFile()
        {
            string empty = Path.Combine(this.Folder, "empty.json");
            // An empty UART list and a null NOR list count as no projects, so loading returns null
            // instead of an empty list.
            File.WriteAllText(empty, "{ \"UartProjects\": [], \"TftpNorProjects\": null }");

            Assert.Null(FileReader.LoadProjectList(empty));
            // A missing file is refused the same way, with null rather than an exception.
            Assert.Null(FileReader.LoadProjectList(Path.Combine(this.Folder, "missing.json")));
        }

        [Fact]
        public void SavesAndReloadsAnEditedFileList()
        {
            string image = this.WriteFile("rootfs.img", 300);
            ProjectList projectList = FileReader.LoadProjectList("\\Config\\DownloadConfig.json");
            UartProjectInfo project = projectList.UartProjects[0];
            // Drops the third row (IMG) and appends a new one, keeping three rows in all.
            project.Files.RemoveAt(2);
            project.Files.Add(new UartFileInfo { Selected = true, FullFileName = image, FileType = "IMG", FileId = 7, StartAddress = "0x100" });
            projectList.TftpNandProjects[0].Files[0].Address = "0x200000";
            string saved = Path.Combine(this.Folder, "saved.json");

            Assert.True(FileReader.SaveProjectList(saved, projectList));
            ProjectList reloaded = FileReader.LoadProjectList(saved);

            Assert.Equal(saved, reloaded.ConfigFileName);
            // ConfigFileName is set from the load path and never written into the JSON.
            Assert.DoesNotContain("ConfigFileName", File.ReadAllText(saved));
            UartFileInfo added = reloaded.UartProjects[0].Files.Last();
            Assert.Equal(3, reloaded.UartProjects[0].Files.Count);
            // FileLength, 300, is read from the file on disk when the list is loaded.
            Assert.Equal(new object[] { image, 7, "0x100", true, 300UL }, new object[] { added.FullFileName, added.FileId, added.StartAddress, added.Selected, added.FileLength });
            // AddressValue is the parsed hex address: 0x200000.
            Assert.Equal(0x200000UL, reloaded.TftpNandProjects[0].Files[0].AddressValue);
        }

        [Fact]
        public void ChecksFileLengthAndAddressesAgainstTheProject()
        {
            // StartAddressLength 4 allows addresses of up to 4 bytes: 0x80000000 fits, 0x180000000
            // needs 5 bytes and fails, and raising the length to 8 makes it valid.
            UartProjectInfo project = new UartProjectInfo { StartAddressLength = 4 };
            UartFileInfo file = new UartFileInfo { FullFileName = this.WriteFile("a.bin", 10), StartAddress = "0x80000000" };
            project.Files.Add(file);
            project.RefreshFileLengths();

            Assert.True(project.Files[0].IsValidFileLength && file.IsValidStartAddress);
            Assert.Equal(0x80000000UL, file.StartAddressValue);
            file.StartAddress = "0x180000000";
            Assert.False(project.Files[0].IsValidStartAddress);
            project.StartAddressLength = 8;
            Assert.True(project.Files[0].IsValidStartAddress);
            // Non-hex digits and an empty string are both invalid.
            file.StartAddress = "0xZ1";
            Assert.False(project.Files[0].IsValidStartAddress);
            file.StartAddress = string.Empty;
            Assert.False(project.Files[0].IsValidStartAddress);

            File.Delete(file.FullFileName);
            // After the file is deleted, refreshing lengths marks the row invalid.
            project.RefreshFileLengths();
            Assert.False(file.IsValidFileLength);

            TftpNorFileInfo tftpFile = new TftpNorFileInfo { Address = "0x1000000000000000" };
            // TFTP addresses may use 64 bits: 16 hex digits fit, while the 17-digit value
            // overflows and is refused.
            Assert.True(tftpFile.IsValidAddress);
            tftpFile.Address = "0x10000000000000000";
            Assert.False(tftpFile.IsValidAddress);
        }

        [Fact]
        public void SelectsPdlAndSdlRowsOnlyWhenValidAndLeavesThemOutOfImages()
        {
            string pdl = this.WriteFile("pdl.bin", 16);
            UartFileInfo valid = new UartFileInfo { FileType = "PDL", FullFileName = pdl, FileLength = 16, StartAddress = "0x100" };
            UartFileInfo invalid = new UartFileInfo { FileType = "SDL", Selected = true, FullFileName = pdl, FileLength = 16, StartAddress = "" };
            UartFileInfo image = new UartFileInfo { FileType = "IMG", Selected = false, FileLength = 0 };

            // AdjustSelected selects the PDL row because its file and address are valid, clears
            // the SDL row with no address, and leaves the zero-length IMG row unselected.
            valid.AdjustSelected();
            invalid.AdjustSelected();
            image.AdjustSelected();

            Assert.Equal(new[] { true, false, false }, new[] { valid.Selected, invalid.Selected, image.Selected });
            // PDL and SDL rows cannot be made into images; IMG and TFTP NAND rows can.
            Assert.Equal(new[] { false, false, true, true }, new[] { valid.CanMake(), invalid.CanMake(), image.CanMake(), new TftpNandFileInfo().CanMake() });
            // MediumType maps NOR, NAND, EMMC and SDIO to 0 to 3.
            Assert.Equal(new uint[] { 0, 1, 2, 3 }, new[] { "NOR", "NAND", "EMMC", "SDIO" }.Select(medium => new UartFileInfo { MediumType = medium }.Medium));
        }
    }
}
