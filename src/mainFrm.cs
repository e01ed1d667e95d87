/*
 * Main window of a map tile collector. Page loads whose URLs name step1, step2 or step3 drive a
 * small state machine held in status. In step2 the chosen pixel box, zoom and map type are parsed
 * from the URL, and a timer polls the page so that tiles it has loaded into the browser cache are
 * copied into a temp folder under names of the form key_zoom_x_y. In step3 a last tile sweep runs,
 * a run log is written, and a TransTif job starts on its own thread with a snapshot of the
 * settings; the form then resets. PinTu and transPicToTif2 stitch collected tiles into png slices
 * and georeferenced GeoTIFF blocks, and readXML loads the settings from syscontrol.xml, with
 * setFrm.initwriteXML writing defaults when reading fails.
 */
namespace CalleRex
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;
    using System.IO;
    using System.Threading;
    using System.Xml;
    using OSGeo.GDAL;
    using System.Runtime.InteropServices;

    public partial class mainFrm : Form
    {
        /// <summary>
        /// Default cache root, built from the user name; readXML replaces it with the ieCache
        /// setting plus a backslash. It must end with a separator, because CopyPicFileFromIeCache
        /// appends names to it directly.
        /// </summary>
        private string ieCacheDir = (@"C:\Documents and Settings\" + Environment.UserName + @"\Local Settings\Temporary Internet Files\");

        /// <summary>
        /// Gathers one line per missing tile from PinTu; it is cleared when step3 starts.
        /// </summary>
        private string erroInfo = "";

        private string noteInfo = "";

        private string picType = "jpg"; //下载图片类型

        /// <summary>
        /// Its last character prefixes every copied tile name, and the whole text must appear in a
        /// cache file name for that file to match.
        /// </summary>
        private string picKey = "lyrs=s";   //下载图片类型

        /// <summary>
        /// Pixel width of each png slice; readXML lowers it to PinXwidthTif when it is larger, so
        /// one slice never spans more than one tif block.
        /// </summary>
        int PinXwidth = 4000;   //分割图幅每次输出大小

        int PinYwidth = 4000;   //分割图幅每次输出大小

        /// <summary>
        /// Pixel width of each GeoTIFF block, read from the boxX setting; transPicToTif2 splits the
        /// selection into blocks of this size.
        /// </summary>
        int PinXwidthTif = 10000;   //拼成tif图最大输出

        int PinYwidthTif = 10000;   //拼成tif图最大输出

        /// <summary>
        /// Set to true unless the YesorNo setting reads exactly "no"; it is only passed on to the
        /// TransTif job.
        /// </summary>
        bool saveYorN = false;

        /// <summary>
        /// Polling speed in seconds; step2 multiplies it by 1000 and puts it into the page template
        /// in place of SPEEDSPEED.
        /// </summary>
        int intMapSpeed = 2;

        /// <summary>
        /// Output folder, chosen in step2; an empty value there cancels the run, and if it is still
        /// empty in step3 a timestamped folder is used.
        /// </summary>
        private string strSaveDir = "";// 图片处理目录，根据日期时间生成

        /// <summary>
        /// Folder that collects the copied tiles; the TempSaveDir setting replaces it and is also
        /// shown in txtGarberoPic.
        /// </summary>
        private string strPicTempDir = Environment.CurrentDirectory + @"\daoglemap"; //中间产品存在这

        public mainFrm()
        {
            this.InitializeComponent();
        }

        private void mainFrm_Load(object sender, EventArgs e)
        {
            // initMap runs first so the settings are loaded before anything else. Turning off
            // cross-thread checks lets the timer and progress threads touch controls;
            // copyViewTiles still marshals itself onto the UI thread because the browser control
            // needs that.
            this.initMap();
            CheckForIllegalCrossThreadCalls = false;
            this.Width = 1150;
            this.Height = 700;
            this.Location = new Point(0, 0);
            try
            {
                // A missing or unreadable icon file is ignored and the default icon stays.
                this.Icon = new Icon("garbero.ico");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Resets the form to its starting state: it loads the start page from richTextBox1, sets
        /// status to init, rereads the settings and stops polling. It is called on load, when step2
        /// is cancelled, after step3 and by the Init button.
        /// </summary>
        private void initMap()
        {
            this.webBrowser1.DocumentText = this.richTextBox1.Text;
            this.status = "init";
            this.txtGarberoPic.Text = this.strPicTempDir;

            this.readXML();
            this.strSaveDir = "";
            this.timer1.Stop();
        }

        /// <summary>
        /// Reads every node and matches elements by local name, taking their text with ReadString.
        /// A non-numeric Speed, boxX or boxY leaves the previous value. Any exception, such as a
        /// missing file or bad XML, makes it write the defaults and read again.
        /// </summary>
        private void readXML()
        {
            XmlTextReader xr = null;
            try
            {
                xr = new XmlTextReader(AppDomain.CurrentDomain.BaseDirectory + "syscontrol.xml");
                while (xr.Read())
                {
                    if (xr.LocalName.Equals("YesorNo"))
                    {

                        if (xr.ReadString() == "no")
                        {
                            this.saveYorN = false;
                        }
                        else
                        {
                            this.saveYorN = true;
                        }

                    }
                    if (xr.LocalName.Equals("TempSaveDir"))
                    {
                        this.strPicTempDir = xr.ReadString();
                        this.txtGarberoPic.Text = this.strPicTempDir;
                    }
                    if (xr.LocalName.Equals("Speed"))
                    {
                        try
                        {
                            this.intMapSpeed = Convert.ToInt32(xr.ReadString());
                        }
                        catch
                        {
                        }
                    }
                    if (xr.LocalName.Equals("boxX"))
                    {
                        try
                        {
                            this.PinXwidthTif = Convert.ToInt32(xr.ReadString());
                        }
                        catch
                        {
                        }
                    }
                    if (xr.LocalName.Equals("boxY"))
                    {
                        try
                        {
                            this.PinYwidthTif = Convert.ToInt32(xr.ReadString());
                        }
                        catch
                        {
                        }
                    }
                    if (xr.LocalName.Equals("ieCache"))
                    {
                        // The backslash is added here, so the setting itself is stored without a
                        // trailing separator.
                        this.ieCacheDir = xr.ReadString() + @"\";
                    }
                }
                xr.Close();
            }
            catch
            {
                // The reader is closed first, so the defaults can be written to the same file.
                if (xr != null)
                {
                    xr.Close();
                }
                setFrm.initwriteXML();
                this.readXML();
            }
            // A cache value of initlocal also makes it write the defaults and read them again.
            if (this.ieCacheDir == "initlocal\\")
            {
                setFrm.initwriteXML();
                this.readXML();
            }
            // Clamps slice sizes to block sizes, for example a boxX of 3000 lowers PinXwidth from
            // 4000 to 3000.
            if (this.PinXwidth > this.PinXwidthTif)
            {
                this.PinXwidth = this.PinXwidthTif;
            }
            if (this.PinYwidth > this.PinYwidthTif)
            {
                this.PinYwidth = this.PinYwidthTif;
            }
        }

        /// <summary>
        /// Returns the text between the first and second '=' of a query part, so a part such as
        /// a=1000 gives 1000. A part with no '=' throws IndexOutOfRangeException.
        /// </summary>
        private string getLastNum(string strA)
        {
            string[] tmps = strA.Split('=');
            return tmps[1];
        }

        delegate void WebbrowserDelegate();

        /// <summary>
        /// Creates the folder if needed, then turns the selection's pixel box into tile indices by
        /// dividing by 256 and flooring. For example xleft 1000 and xright 1800 give tiles 3 to 7,
        /// a span of 5. It returns true whenever the copy does not throw.
        /// </summary>
        private bool getPictoDir(string iePicDir)
        {
            if (Directory.Exists(iePicDir))
            {
            }
            else
            {
                Directory.CreateDirectory(iePicDir);
            }
            int x1 = (int)Math.Floor(this.xleft / 256.0);
            int y1 = (int)Math.Floor(this.yleft / 256.0);
            int x2 = (int)Math.Floor(this.xright / 256.0);
            int y2 = (int)Math.Floor(this.yright / 256.0);
            this.CopyPicFileFromIeCache(this.ieCacheDir, this.zoom, x1, y1, x2 - x1 + 1, y2 - y1 + 1, iePicDir, this.maptype);

            return true;
        }

        /// <summary>
        /// Copies only when the target is absent and the source exists, so tiles already collected
        /// are kept and repeated polls do not copy them again.
        /// </summary>
        private void FileCopy(string path, string path2)
        {
            if (!File.Exists(path2) && File.Exists(path))
            {
                File.Copy(path, path2);
            }
        }

        /// <summary>
        /// Collects the digits that follow the first occurrence of strKey and stops at the first
        /// non-digit, since setting ixx to the length ends the loop. For example,
        /// "...&amp;x=123&amp;y=4..." with "&amp;x=" gives 123. If no digit follows it returns -1,
        /// and a digit run too long for an int makes Convert.ToInt32 throw.
        /// </summary>
        private int getIntFromDir(string strFN, string strKey)
        {
            int val = -1;
            string str = "";
            int ixx = 0;
            while (ixx < (strFN.Length - (strFN.IndexOf(strKey) + strKey.Length)))
            {
                string str2 = strFN.Substring((strFN.IndexOf(strKey) + strKey.Length) + ixx, 1);
                if ((Convert.ToChar(str2) >= '0') && (Convert.ToChar(str2) <= '9'))
                {
                    str = str + str2;
                }
                else
                {
                    ixx = strFN.Length;
                }
                ixx++;
            }
            if (str != "")
            {
                val = Convert.ToInt32(str);
            }
            return val;
        }

        
        /// <summary>
        /// Walks the cache tree depth first, subfolders before files, and copies each tile whose
        /// name matches the type, zoom and key and whose x and y fall in the half-open box
        /// [intBoxX, intBoxX+intSubBoxX) by [intBoxY, intBoxY+intSubBoxY). Copies go to strPicDir
        /// as keychar_zoom_x_y.type. Any exception abandons the rest of that folder without a
        /// message, while a failure in a subfolder is caught by that subfolder's own call.
        /// </summary>
        public void CopyPicFileFromIeCache(string dir, int intZ, int intBoxX, int intBoxY, int intSubBoxX, int intSubBoxY, string strPicDir, string maptype)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(dir);
            try
            {
                foreach (DirectoryInfo subInfo in dirInfo.GetDirectories())
                {
                    // DirectoryInfo.ToString gives back the path it was built from, which here
                    // ends in a backslash, so plain concatenation forms the child path.
                    this.CopyPicFileFromIeCache(dirInfo+ subInfo.Name + @"\", intZ, intBoxX, intBoxY, intSubBoxX, intSubBoxY, strPicDir, maptype);
                }
                FileInfo[] files = dirInfo.GetFiles("*.*");
                for (int i = 0; i < files.Length; i++)
                {
                    FileInfo subInfo = files[i];
                    string fn = subInfo.Name.ToLower();
                    // A name under four characters cannot hold a tile type: that file is skipped.
                    if (fn.Length < 4)
                    {
                        continue;
                    }
                    // The zoom test includes the trailing '&', so asking for zoom 1 does not match
                    // a name that holds &z=15&.
                    if (((((fn.Substring(fn.Length - 4, 4) == ("."+this.picType)) && (fn.IndexOf("&x=") != -1)) && (fn.IndexOf("&y=") != -1)) && (fn.IndexOf("&z=" + intZ.ToString() + "&") != -1)) && (fn.IndexOf(this.picKey) != -1)) 
                    {
                        int cuX = this.getIntFromDir(fn, "&x=");
                        int cuY = this.getIntFromDir(fn, "&y=");
                        int cuZ = this.getIntFromDir(fn, "&z=");
                        if (((cuX != -1) && (cuY != -1)) && (cuZ != -1))
                        {
                            // With intBoxX 3 and intSubBoxX 5, tiles 3 to 7 are accepted and tile
                            // 8 is not. The zoom is checked again against the parsed value.
                            if (((((cuX >= intBoxX) && (cuX < (intBoxX + intSubBoxX))) && ((cuY >= intBoxY) && (cuY < (intBoxY + intSubBoxY)))) && (cuZ == intZ)))
                            {
                                string ifn = dirInfo.ToString() + subInfo.Name;

                                // The file name uses the form's zoom field, not intZ.
                                this.FileCopy(ifn, strPicDir + @"\" + picKey.Substring(picKey.Length - 1, 1) + "_" + zoom.ToString() + "_" + cuX.ToString() + "_" + cuY.ToString() + "." + this.picType);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Returns the chosen folder, or an empty string when the dialog is cancelled.
        /// </summary>
        private string getSaveDir()
        {
            string path = "";
            using (OpenFolderDialog folder = new OpenFolderDialog())
            {
                if (folder.ShowDialog() == DialogResult.OK)
                {
                    path = folder.Path;
                }
            }
            return path;
        }
 
        /// <summary>
        /// Draws every tile that covers the pixel box [minX,maxX) by [minY,maxY) onto one bitmap
        /// and saves it as ix_iy.png in strSaveDir, replacing any older file, and returns that
        /// path. For example, minX 1000 gives tilex 3 and a shift of 1000%256 = 232, so tile 3 is
        /// drawn at -232 and tile 4 at 24. A missing tile leaves its area blank and adds a line to
        /// erroInfo.
        /// </summary>
        private string PinTu(int minX, int minY, int maxX, int maxY, int ix, int iy, string strDirSource, string strSaveDir, string PicType)
        {
            int tilex = (int)Math.Floor(minX / 256.0);
            int tiley = (int)Math.Floor(minY / 256.0);
            int tilex2 = (int)Math.Floor(maxX / 256.0);
            int tiley2 = (int)Math.Floor(maxY / 256.0);
            int w = 1 + (tilex2 - tilex);
            int h = 1 + (tiley2 - tiley);

            Bitmap bitMap = new Bitmap(maxX - minX, maxY - minY);
            Graphics gmap = Graphics.FromImage(bitMap);
            for (int ixx = tilex; ixx < (tilex + w); ixx++)
            {
                for (int iyy = tiley; iyy < (tiley + h); iyy++)
                {
                    string filex = picKey.Substring(picKey.Length - 1, 1) + "_" + zoom.ToString() + "_" + ixx.ToString() + "_" + iyy.ToString() + "." + PicType;
                    if (File.Exists(strDirSource + @"\" + filex))
                    {
                        Image image = Image.FromFile(strDirSource + @"\" + filex);
                        gmap.DrawImage(image, (ixx - tilex) * 256 - (minX % 256), (iyy - tiley) * 256 - (minY % 256));
                        image.Dispose();
                    }
                    else
                    {
                        this.erroInfo = this.erroInfo + "图幅" + ix.ToString() + "_" + iy.ToString() + "缺失格网" + filex + "\n";
                    }
                }
            }

            if (File.Exists(strSaveDir + @"\" + ix.ToString() + "_" + iy.ToString() + ".png"))
            {
                File.Delete(strSaveDir + @"\" + ix.ToString() + "_" + iy.ToString() + ".png");
            }

            bitMap.Save(strSaveDir + @"\" + ix.ToString() + "_" + iy.ToString() + ".png");
            gmap.Dispose();
            bitMap.Dispose();
            return strSaveDir + @"\" + ix.ToString() + "_" + iy.ToString() + ".png";
        }

        /// <summary>
        /// Copies a raster band by band and row by row into a new GTiff with the same size and band
        /// count. Pixels pass through an int buffer, which is why the pixel stride is 4 and the
        /// line stride is 4 times the width. No projection or geotransform is set here.
        /// </summary>
        private void transPicToTif(string picDir, string TiffDir, double topXX, double topYY, double pixelWidthX, double pixelWidthY)
        {
            Gdal.AllRegister();
            Dataset hDataset = Gdal.Open(picDir, Access.GA_ReadOnly);
            Driver hDriver_tif = Gdal.GetDriverByName("GTiff");
            Dataset hDstDataset = hDriver_tif.Create(TiffDir, hDataset.RasterXSize, hDataset.RasterYSize, hDataset.RasterCount, DataType.GDT_Byte,  null);
            //逐通道逐行复制
            for (int i = 1; i <= hDataset.RasterCount; i++)
            {
                int[] buffarray = new int[hDataset.RasterXSize];
                int[] BandList = new int[1] { i };
                for (int j = 0; j < hDataset.RasterYSize; j++)
                {
                    hDataset.ReadRaster(0, j, hDataset.RasterXSize, 1, buffarray, hDataset.RasterXSize, 1, 1, BandList, 4, 4 * hDataset.RasterXSize, 1);
                    hDstDataset.WriteRaster(0, j, hDataset.RasterXSize, 1, buffarray, hDataset.RasterXSize, 1, 1, BandList, 4, 4 * hDataset.RasterXSize, 1);
                }
            }
        }

        /// <summary>
        /// Splits the selection into GeoTIFF blocks of PinXwidthTif by PinYwidthTif named k_r.tif,
        /// and fills each block from the overlapping ii_jj.png slices in strSaveDir. For example, a
        /// 25000-pixel width with 10000-pixel blocks gives three blocks, 10000, 10000 and 5000
        /// wide, because the last block takes the remainder.
        /// </summary>
        private void transPicToTif2()
        {
            //在strSaveDir保存pngs 每个tif转出的图 左上坐标都有
            int TifPinNumX = (int)Math.Ceiling((double)(xright - xleft) / PinXwidthTif);
            int TifPinNumY = (int)Math.Ceiling((double)(yright - yleft) / PinYwidthTif);
            Gdal.AllRegister();
            Driver hDriver_tif = Gdal.GetDriverByName("GTiff");
            for (int k = 0; k < TifPinNumX; k++)
            {
                for (int r = 0; r < TifPinNumY; r++)
                {
                    int thePinXwidthTif = PinXwidthTif;
                    int thePinYwidthTif = PinYwidthTif;
                    if (k == TifPinNumX - 1)
                    {
                        // When the width is an exact multiple, for example 20000 with 10000-pixel
                        // blocks, the last block is still a full 10000 pixels.
                        thePinXwidthTif = xright - xleft - (TifPinNumX - 1) * PinXwidthTif;
                    }
                    if (r == TifPinNumY - 1)
                    {
                        thePinYwidthTif = yright - yleft - (TifPinNumY - 1) * PinYwidthTif;
                    }
                    Dataset hDstDataset = hDriver_tif.Create(strSaveDir + @"\" + k.ToString() + "_" + r.ToString() + ".tif", thePinXwidthTif, thePinYwidthTif, 4, DataType.GDT_Byte, null);
                    // Slice range for block k, taken before the decrement below. With 4000-pixel
                    // slices and k=1, ceil(10000/4000)=3 and ceil(20000/4000)=5, which become
                    // slices 2 to 4 after the decrement and cover pixels 8000 to 20000.
                    int PinNumX1 = (int)Math.Ceiling((double)(k * PinXwidthTif) / PinXwidth);
                    int PinNumX2 = (int)Math.Ceiling((double)((k + 1) * PinXwidthTif) / PinXwidth);
                    if (k == TifPinNumX - 1)
                    {
                        // The last block runs to the last slice of the whole selection instead of
                        // a full block's worth.
                        PinNumX2 = (int)Math.Ceiling((double)(xright - xleft) / PinXwidth);
                    }
                    int PinNumY1 = (int)Math.Ceiling((double)(r * PinYwidthTif) / PinYwidth);
                    int PinNumY2 = (int)Math.Ceiling((double)((r + 1) * PinYwidthTif) / PinYwidth);
                    if (r == TifPinNumY - 1)
                    {
                        PinNumY2 = (int)Math.Ceiling((double)(yright - yleft) / PinYwidth);
                    }

                    PinNumX1--;
                    PinNumX2--;
                    PinNumY1--;
                    PinNumY2--;

                    // For the first block ceil(0)=0 drops to -1, so it is raised back to slice 0.
                    if (PinNumX1 < 0) PinNumX1 = 0;
                    if (PinNumY1 < 0) PinNumY1 = 0;
                    int thePinTifXcompare = 0;
                    int thePinTifYcompare = 0;

                    for (int ii = PinNumX1; ii <= PinNumX2; ii++)
                    {
                        for (int jj = PinNumY1; jj <= PinNumY2; jj++)
                        {
                            //打开图片
                            Dataset hDataset = Gdal.Open(strSaveDir + @"\" + ii.ToString() + "_" + jj.ToString() + ".png", Access.GA_ReadOnly);
                            //目标矩阵宽度，就是当前图片剩下部分的宽度
                            int w1 = PinXwidth;
                            int w12 = 0;
                            if (ii == PinNumX1)
                            {
                                // In the same example, the first slice ii=2 gets w1 = 3*4000%10000
                                // = 2000 and w12 = 2000. So it reads the 2000 pixels from its
                                // offset 2000 onward, which are pixels 10000 to 12000 of the
                                // selection.
                                w1 = w1 - PinXwidth + (ii + 1) * PinXwidth % PinXwidthTif;
                                w12 = PinXwidth - (ii + 1) * PinXwidth % PinXwidthTif;
                            }
                            if (ii == PinNumX2)
                            {
                                // For the last slice ii=4, 5*4000%10000 = 0, so the full 4000
                                // pixels are used. In the last block the slice's own raster width
                                // is used instead, with no offset.
                                w1 = w1 - (ii + 1) * PinXwidth % PinXwidthTif;
                                if (k == TifPinNumX - 1)
                                {
                                    w1 = hDataset.RasterXSize;
                                    w12 = 0;
                                }
                            }
                            int h1 = PinYwidth;
                            int h12 = 0;
                            if (jj == PinNumY1)
                            {
                                h1 = h1 - PinYwidth + (jj + 1) * PinYwidth % PinYwidthTif;
                                h12 = PinYwidth - (jj + 1) * PinYwidth % PinYwidthTif;
                            }
                            if (jj == PinNumY2)
                            {
                                h1 = h1- (jj + 1) * PinYwidth % PinYwidthTif;
                                if (r == TifPinNumY - 1)
                                {
                                    h1 = hDataset.RasterYSize;
                                    h12 = 0;
                                }
                            }
                            if (ii == PinNumX1)
                            {
                                // The width of the first png slice fixes where every later png in
                                // this tif column lands (tmpw11 below).
                                thePinTifXcompare = w1;
                            }
                            if (jj == PinNumY1)
                            {
                                thePinTifYcompare = h1;
                            }
                            // Bands 1 to 3 are read from the png row by row; band 4 is filled with
                            // 255 throughout, which makes the block fully opaque.
                            for (int bandnum = 1; bandnum < 5; bandnum++)
                            {
                                int[] buffarray = new int[w1];
                                int[] BandList = new int[1] { bandnum };
                                for (int j = 0; j < h1; j++)
                                {
                                    if (bandnum == 4)
                                    {
                                        for (int jjj = 0; jjj < buffarray.Length; jjj++)
                                        {
                                            buffarray[jjj] = 255;
                                        }
                                    }
                                    else
                                    {
                                        hDataset.ReadRaster(w12, h12 + j, w1, 1, buffarray, w1, 1, 1, BandList, 4, 4 * w1, 1);
                                    }
                                    // Destination column: in the example, slice 2 gives
                                    // 0*4000+2000-4000, which is clamped to 0, slice 3 gives 2000
                                    // and slice 4 gives 6000, so the slices abut.
                                    int tmpw11 = (ii-PinNumX1) * PinXwidth + thePinTifXcompare - PinXwidth;
                                    if (tmpw11 < 0)
                                    {
                                        tmpw11 = 0;
                                    }
                                    int tmph11 = (jj-PinNumY1) * PinYwidth + thePinTifYcompare - PinYwidth;
                                    if (tmph11 < 0)
                                    {
                                        tmph11 = 0;
                                    }
                                    hDstDataset.WriteRaster(tmpw11, tmph11 + j, w1, 1, buffarray, w1, 1, 1, BandList, 4, 4 * w1, 1);
                                }
                            }
                            // Spherical Mercator definition on a sphere of radius 6378137. It is
                            // set again after every slice, but the value is the same each time.
                            string strWKT = "PROJCS[\"Popular Visualisation CRS / Mercator\",GEOGCS[\"Popular Visualisation CRS\",DATUM[\"Popular_Visualisation_Datum\",SPHEROID[\"Popular_Visualisation_Sphere\",6378137.0,0.0]],PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]],PROJECTION[\"Mercator_1SP\"],PARAMETER[\"false_easting\",0.0],PARAMETER[\"false_northing\",0.0],PARAMETER[\"central_meridian\",0.0],PARAMETER[\"scale_factor\",1.0],UNIT[\"Meter\",1.0]]";
                            hDstDataset.SetProjection(strWKT);

                            //写tif投影系统信息
                            double[] argin1 = new double[6];
                            // Converts the selection's left pixel to metres. The world is
                            // 256·2^zoom pixels wide, and 20037507.067161843 is about half of the
                            // 40075014.13432369-metre width used below, so pixel 0 maps to about
                            // -20037507 m; at zoom 0, pixel 128 maps to about 0.
                            double zuoSx = xleft * 20037507.067161843 * 2.0 / (Math.Pow(2.0, this.zoom) * 256.0) - 20037507.067161843;
                            // Uses yright, the bottom pixel row, so zuoSy is the bottom edge in
                            // metres; argin1[3] adds the pixel height back to reach the top edge
                            // of each tile.
                            double zuoSy = 20037507.067161843 - (this.yright * 20037507.067161843 * 2.0) / (Math.Pow(2.0, this.zoom) * 256.0);
                            // Metres per pixel at this zoom, for example about 156543 at zoom 0;
                            // it serves as both the x and the y resolution.
                            double xWidth = 40075014.13432369 / (Math.Pow(2.0, this.zoom) * 256.0);
                            // Block k starts k·PinXwidthTif pixels to the right of the selection's
                            // left edge.
                            argin1[0] = zuoSx + k * PinXwidthTif * xWidth;//top left x
                            argin1[1] = xWidth;                           //w-e pixel resolution
                            argin1[2] = 0.0;                              //rotation, 0 if image is "north up"
                            // Top edge of tif row r: bottom edge plus (yright - yleft -
                            // r*PinYwidthTif) pixels, so row 0 starts at the selection's top,
                            // yleft.
                            argin1[3] = zuoSy + (yright - yleft - r * PinYwidthTif) * xWidth;//top left y
                            argin1[4] = 0.0;                              //rotation, 0 if image is "north up"
                            argin1[5] = xWidth * -1.0;                    //n-s pixel resolution
                            hDstDataset.SetGeoTransform(argin1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the progress dialog modally on the thread step3 starts, so it blocks that thread
        /// and not the UI thread.
        /// </summary>
        private void showProgress()
        {
            prBar pb = new prBar(this);
            pb.ShowDialog();
        }

        /// <summary>
        /// Unpacks the 14-element array built in step3; the casts depend on that exact order and on
        /// the types there. The TransTif object is constructed and not kept.
        /// </summary>
        private void transTifProgress(object job)
        {
            object[] a = (object[])job;
            new TransTif((int)a[0], (int)a[1], (int)a[2], (int)a[3], (int)a[4], (int)a[5], (int)a[6], (int)a[7], (int)a[8], (string)a[9], (string)a[10], (string)a[11], (string)a[12], (bool)a[13]);
        }

        /// <summary>
        /// Dispatches on the lowercased URL of each finished load. Loads from setting DocumentText
        /// name none of the steps, so resetting the page here does not trigger another step.
        /// </summary>
        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (e.Url.ToString().ToLower() != "")
            {
                string kongjiAdd = e.Url.ToString().ToLower();
                if (kongjiAdd.IndexOf("step1.html", 0) != -1)
                {
                    this.status = "step1";
                    this.webBrowser1.DocumentText = this.richTextBox1.Text;
                    return;
                }
                if (kongjiAdd.IndexOf("step2.html", 0) != -1)
                {
                    this.status = "step2";
                    // An encoded '?' is decoded so that the query can be split off. Its
                    // '&'-separated parts are then read by position only: xleft, yleft, xright,
                    // yright, zoom, map type, lngMin, latMax, lngMax and latMin.
                    string kongjiAdd3 = e.Url.ToString().ToLower().Replace("%3f", "?");
                    string[] kongjiAddArr = kongjiAdd3.Split(new char[]{'?'});
                    string[] contentArr = kongjiAddArr[1].Split(new char[] { '&' });
                    this.xleft = Convert.ToInt32(this.getLastNum(contentArr[0]));
                    this.yleft = Convert.ToInt32(this.getLastNum(contentArr[1]));
                    this.xright = Convert.ToInt32(this.getLastNum(contentArr[2]));
                    this.yright = Convert.ToInt32(this.getLastNum(contentArr[3]));
                    this.zoom = Convert.ToInt32(this.getLastNum(contentArr[4]));
                    this.maptype = this.getLastNum(contentArr[5]);
                    this.lngMin = Convert.ToDouble(this.getLastNum(contentArr[6]));
                    this.latMax = Convert.ToDouble(this.getLastNum(contentArr[7]));
                    this.lngMax = Convert.ToDouble(this.getLastNum(contentArr[8]));
                    this.latMin = Convert.ToDouble(this.getLastNum(contentArr[9]));
                    string pageHtml = this.richTextBox2.Text;
                    pageHtml = pageHtml.Replace("SPEEDSPEED",(this.intMapSpeed*1000).ToString());
                    // The second page template gets the polling interval and the whole lowercased
                    // step2 URL.
                    pageHtml = pageHtml.Replace("inputItemsinputItems", kongjiAdd);
                    this.webBrowser1.DocumentText = pageHtml;
                    // Polling starts before the folder dialog opens; cancelling it stops polling
                    // and resets the form.
                    this.timer1.Start();

                    this.strSaveDir = this.getSaveDir();
                    if (this.strSaveDir == "")
                    {
                        this.timer1.Stop();
                        this.initMap();
                        return;
                    }
                    return;
                }
                if (kongjiAdd.IndexOf("step3.html", 0) != -1)
                {
                    this.timer1.Stop();
                    this.status = "step3";

                        // Makes sure the daoglemap folder and its marker file exist under the
                        // current directory.
                        Directory.CreateDirectory(Environment.CurrentDirectory + @"\daoglemap");
                        if (!File.Exists(Environment.CurrentDirectory + @"\daoglemap\iecachedaogle.txt"))
                           File.Create(Environment.CurrentDirectory + @"\daoglemap\iecachedaogle.txt").Close();

                    Thread th1 = new Thread(new ThreadStart(this.showProgress));
                    th1.Start();

                    if (this.strSaveDir == "")
                    {
                        // Fallback folder named Year_Month_Day_Hour_Minute_Second, without zero
                        // padding.
                        this.strSaveDir = Environment.CurrentDirectory + @"\" + DateTime.Now.Year.ToString() + "_" + DateTime.Now.Month + "_" + DateTime.Now.Day + "_" + DateTime.Now.Hour + "_" + DateTime.Now.Minute + "_" + DateTime.Now.Second;
                        Directory.CreateDirectory(this.strSaveDir);
                    }
                    if (File.Exists(this.strSaveDir + @"\稻歌拼图日志.txt"))
                    {
                        File.Delete(this.strSaveDir + @"\稻歌拼图日志.txt");
                    }
                    File.Create(this.strSaveDir + @"\稻歌拼图日志.txt").Close();
                    // The run log is recreated on each run and written in the gb2312 encoding.
                    StreamWriter sw = new StreamWriter(this.strSaveDir + @"\稻歌拼图日志.txt", false, Encoding.GetEncoding("gb2312"));

                    // Each of the four map-type labels picks the tile extension and the cache key.
                    // Two of the labels share the png/lyrs=m pair, and an unknown label keeps the
                    // previous pair.
                    switch (this.maptype)
                    {
                        case "卫星":
                            this.picType = "jpg";
                            this.picKey = "lyrs=s";  //post有lyrs值，只定位卫星影像
                            break;

                        case "地图":
                            this.picType = "png";
                            this.picKey = "lyrs=m";
                            break;

                        case "地形":
                            this.picType = "jpg";
                            this.picKey = "lyrs=t";
                            break;

                        case "混合地图":
                            this.picType = "png";
                            this.picKey = "lyrs=m";
                            break;
                    }
                    // Final sweep: copies every cached tile of the selection at the selection's
                    // zoom into the temp folder.
                    this.getPictoDir(this.strPicTempDir);

                    sw.WriteLine("---------软件名：稻歌google map截获器--------");
                    sw.WriteLine("---------版本号：V1.1--------");
                    sw.WriteLine("---------版  权：稻歌软件工作室制作，免费使用，欢迎传播");
                    //纬度范围
                    sw.WriteLine("纬度范围 " + this.latMin.ToString() + "至" + this.latMax.ToString() + "\n");
                    //经度范围
                    sw.WriteLine("经度范围 " + this.lngMin.ToString() + "至" + this.lngMax.ToString() + "\n");
                    //影像级别
                    sw.WriteLine("影像级别 " + this.zoom.ToString() + " (Google地图级别为0-20)\n");
                    //影像类别Z
                    sw.WriteLine("下载类型 " + this.maptype + "影像 (类型可以为卫星、地图、地形)\n\n");
                    //图像格式
                    sw.WriteLine("图像格式 tif");
                    // Cleared before stitching starts, so erroInfo only holds missing tiles from
                    // this run.
                    this.erroInfo = "";
                    sw.WriteLine("拼图时间 " + DateTime.Now.ToString());
                    sw.WriteLine("欢迎访问稻歌软件工作室网站 www.mapstudio.example，欢迎您的意见和建议！");
                    sw.Flush();
                    sw.Dispose();

                    // Stitching and tif output run on their own thread through TransTif, so the UI
                    // thread goes on to write the usage log and reset. The job's values are handed
                    // over at the start, as the reset rereads the settings and clears strSaveDir.
                    Thread th3 = new Thread(new ParameterizedThreadStart(this.transTifProgress));
                    th3.Start(new object[] { this.zoom, this.xleft, this.xright, this.yleft, this.yright, this.PinXwidth, this.PinYwidth, PinXwidthTif, PinYwidthTif, this.strSaveDir, this.picKey, this.strPicTempDir, this.picType, this.saveYorN });

                    //写入日志
                    if (!File.Exists(Environment.CurrentDirectory + @"\log.txt"))
                    {
                        File.Create(Environment.CurrentDirectory + @"\log.txt").Close();
                    }
                    // log.txt is appended to and keeps one entry per run, the same file the log
                    // button opens.
                    StreamWriter sw2 = new StreamWriter(Environment.CurrentDirectory + @"\log.txt", true, Encoding.GetEncoding("gb2312"));
                    sw2.WriteLine("时间 " + DateTime.Now.ToString());
                    sw2.WriteLine("纬度范围 " + latMin.ToString() + "至" + latMax.ToString());
                    sw2.WriteLine("经度范围 " + lngMin.ToString() + "至" + lngMax.ToString());
                    sw2.WriteLine("影像级别 " + this.zoom.ToString() + " (Google地图级别为0-20)");
                    sw2.WriteLine("下载类型 " + this.maptype);
                    sw2.WriteLine("存储目录 " + this.strSaveDir);
                    sw2.WriteLine("---------------------------");
                    sw2.Flush();
                    sw2.Dispose();
                    // The reset restarts at the first page and rereads syscontrol.xml, so settings
                    // changed in the settings dialog take effect from here.
                    initMap();
                    this.strSaveDir = "";
                }
            }
        }

        /// <summary>
        /// Runs on a new thread each tick and acts only in step2 while the label reads stop, so the
        /// label doubles as a busy flag that keeps copies from overlapping.
        /// </summary>
        private void Jiankongstep2()
        {
            if ((this.status == "step2") && (this.labelControl.Text == "stop"))
            {
                this.copyViewTiles();
            }
        }

        /// <summary>
        /// Handles one page round trip. When the hidden field infoState reads WaitPicSave, it sets
        /// PicSaving, copies the tiles of the current view named in infoItems, then sets
        /// MapDrivering. Any exception is swallowed, so a failure after the first change leaves the
        /// label at working and the field at PicSaving.
        /// </summary>
        private void copyViewTiles()
        {
            //very important; 如果这个跨线程访问web可能发生错误; webbrowser不允许跨线程访问.
            if ((this.webBrowser1.InvokeRequired) || (this.labelControl.InvokeRequired))
            {
                WebbrowserDelegate myNewDelegate = new WebbrowserDelegate(copyViewTiles);
                // Called from a timer thread, it queues itself on the UI thread and returns at
                // once.
                this.BeginInvoke(myNewDelegate, new object[] { });
                return;
            }
            try
            {
                if (webBrowser1.Document.GetElementById("infoState").GetAttribute("value") == "WaitPicSave")
                {
                    this.webBrowser1.Document.GetElementById("infoState").SetAttribute("value", "PicSaving");
                    this.labelControl.Text = "working";
                    string ziLi = this.webBrowser1.Document.GetElementById("infoItems").GetAttribute("value");
                    // Fields of infoItems are '*'-separated: 1 is the zoom, 2 and 3 are the left
                    // and right x, and 4 and 5 are the top and bottom y.
                    string[] ziLiArr = ziLi.Split(new char[]{'*'});
                    int cuZoom = Convert.ToInt32(ziLiArr[1]);
                    int cupointxleft = Convert.ToInt32(ziLiArr[2]);
                    int cupointyleft = Convert.ToInt32(ziLiArr[4]);
                    int cupointxright = Convert.ToInt32(ziLiArr[3]);
                    int cupointyright = Convert.ToInt32(ziLiArr[5]);

                    cupointxleft = (int)Math.Floor(cupointxleft / 256.0);
                    cupointyleft = (int)Math.Floor(cupointyleft / 256.0);
                    cupointxright = (int)Math.Floor(cupointxright / 256.0);
                    cupointyright = (int)Math.Floor(cupointyright / 256.0);
                    // Tiles go to the folder shown in txtGarberoPic, not to strPicTempDir.
                    this.CopyPicFileFromIeCache(ieCacheDir, cuZoom, cupointxleft, cupointyleft, cupointxright - cupointxleft + 1, cupointyright - cupointyleft + 1, this.txtGarberoPic.Text, this.maptype);

                    this.webBrowser1.Document.GetElementById("infoState").SetAttribute("value", "MapDrivering");
                    this.labelControl.Text = "stop";
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each tick in step2 starts a fresh thread; the label check in Jiankongstep2 keeps
        /// overlapping ticks from copying twice.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (this.status == "step2")
            {
                Thread th = new Thread(new ThreadStart(this.Jiankongstep2));
                th.Start();
            }
        }

        private void toolStripBtnInit_Click(object sender, EventArgs e)
        {
            this.initMap();
        }

        private void toolStripBtnSet_Click(object sender, EventArgs e)
        {
            // The settings dialog is modal; its changes are read only the next time initMap runs.
            setFrm nsetFrm = new setFrm();
            nsetFrm.ShowDialog();
        }

        private void toolStripBtnHelp_Click(object sender, EventArgs e)
        {
            try
            {
                // The help file is opened by the shell through a path relative to the current
                // directory; any failure shows a message.
                System.Diagnostics.Process.Start("Garbero_Help.pdf");
            }
            catch
            {
                MessageBox.Show("帮助文件丢失!");
            }
        }

        private void toolStripBtnAbout_Click(object sender, EventArgs e)
        {
            about ab = new about();
            ab.ShowDialog();
        }

        private void toolStripDropDownButton2_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the same log.txt that step3 appends to.
                System.Diagnostics.Process.Start("log.txt");
            }
            catch
            {
                MessageBox.Show("系统日志丢失!");
            }
        }



        private void toolStripDropDownButton1_Click(object sender, EventArgs e)
        {
            prj p = new CalleRex.prj();
            p.ShowDialog();

        }

        private void toolStripButton4_Click(object sender, EventArgs e)
        {
            try
            {
                // Any failure to start the browser is ignored.
                System.Diagnostics.Process.Start("IEXPLORE.EXE", "http://www.mapstudio.example");
            }
            catch
            {
            }
        }



        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Holds init, step1, step2 or step3; only step2 is acted on by the timer.
        /// </summary>
        private string status;

        /// <summary>
        /// Selection corners in world pixels at the chosen zoom: xleft and yleft are the top-left
        /// corner, xright and yright the bottom-right, all set in step2.
        /// </summary>
        private int xleft;

        private int yleft;

        private int xright;

        private int yright;

        private int zoom;

        private string maptype;

        /// <summary>
        /// The geographic bounds of the selection; they are only written to the two logs.
        /// </summary>
        private double latMin;

        private double latMax;

        private double lngMin;

        private double lngMax;
    }

 

}
