// Stand-in for the McBch library that makes NAND burner images (the maker's own, not to be had). It
// lays out pages and OOB areas as the real one does, but computes no BCH code: each OOB area is 0xFF.
using System;
using System.IO;
using SystemCore;

namespace GarvaRo
{
    public static class McBch
    {
        public struct TImageInfo
        {
            public int page_size;
            public int ecc_strength;
            public int ecc_step_size;
            public int oob_size;
            public int eraseblock_size;
            public int spl_image_flag;
            public int block_page;
            public int spl_with_uboot;
            public int spl_copys;
        }

        public static int MakeImage(TImageInfo info, string fileName, string targetPath)
        {
            int eccBytes = (info.ecc_strength * 14 + 7) / 8;
            if (info.oob_size < 2 + info.page_size / info.ecc_step_size * eccBytes)
            {
                CLog.Error("OOB size {0} cannot hold the ECC bytes.", info.oob_size);
                return -2;
            }
            try
            {
                byte[] data = File.ReadAllBytes(CFile.GetFullPath(fileName));
                int pageCount = (data.Length + info.page_size - 1) / info.page_size;
                int copyCount = info.spl_image_flag != 0 ? 1 + info.spl_copys : 1;
                int copyPages = info.spl_image_flag != 0 ? (pageCount + info.block_page - 1) / info.block_page * info.block_page : pageCount;
                byte[] page = new byte[info.page_size + info.oob_size];
                string imageName = Path.Combine(CFile.GetFullPath(targetPath), Path.GetFileName(CFile.GetFullPath(fileName)) + ".nand");
                using (FileStream image = new FileStream(imageName, FileMode.Create, FileAccess.Write))
                {
                    for (int copy = 0; copy < copyCount; ++copy)
                    {
                        for (int i = 0; i < pageCount || copy < copyCount - 1 && i < copyPages; ++i)
                        {
                            for (int j = 0; j < page.Length; ++j)
                            {
                                page[j] = 0xFF;
                            }
                            if (i < pageCount)
                            {
                                Array.Copy(data, i * info.page_size, page, 0, Math.Min(info.page_size, data.Length - i * info.page_size));
                            }
                            image.Write(page, 0, page.Length);
                        }
                    }
                }
                CLog.Info("Made NAND image {0}.", imageName);
                return 0;
            }
            catch (Exception e)
            {
                CLog.Error("Make NAND image of {0} failed.", e, fileName);
                return -1;
            }
        }
    }
}
