/*
 * Stitches 256-pixel map tiles from a temp folder into PNG mosaics, then cuts those mosaics into
 * four-band GeoTIFFs georeferenced in spherical Mercator. All of the work runs from the
 * constructor. pintoPng calls PinTu once per mosaic cell, which writes ix_iy.png into the save
 * folder and appends each missing tile name to erroInfo. That list goes into a log only if the log
 * file already exists. transPicToTif then reads the PNGs through GDAL, writes i_j.tif files and
 * deletes the PNGs. Afterwards the temp tiles are removed unless saveYorN is true.
 */
using System;
using System.Drawing;
using OSGeo.GDAL;
using System.IO;
namespace CalleRex
{
    class TransTif
    {
        /// <summary>
        /// xleft to yright are global pixel bounds at this zoom, since PinTu divides them by 256 to
        /// get tile indices. PinXwidth and PinYwidth size the PNG cells, and PinXwidthTif and
        /// PinYwidthTif size the TIFF cells.
        /// </summary>
        public TransTif(int zoom2, int xleft, int xright, int yleft, int yright, int PinXwidth, int PinYwidth, int PinXwidthTif, int PinYwidthTif,  string strSaveDir, string picKey2, string strPicTempDir,string picType,bool saveYorN2)
        {
            // These fields are set before pintoPng runs because PinTu reads zoom and picKey from
            // them to build tile file names.
            saveYorN=saveYorN2;
            zoom = zoom2;
            picKey = picKey2;

            pintoPng(xleft, xright, yleft, yright, PinXwidth, PinYwidth, strPicTempDir, strSaveDir, picType);

            // The missing-tile list is appended in GB2312 only when the log already exists, so
            // without that file erroInfo is discarded.
            if (File.Exists(strSaveDir + "\\稻歌拼图日志.txt"))
            {
                StreamWriter sww = new StreamWriter(strSaveDir + "\\稻歌拼图日志.txt", true, System.Text.Encoding.GetEncoding("gb2312"));
                if (erroInfo != "")
                {
                    sww.WriteLine("");
                    sww.WriteLine("--------图块缺失信息---------");
                    sww.WriteLine(erroInfo);
                }
                sww.Flush();
                sww.Dispose();
            }
            // This step needs the PNGs that pintoPng has just written, and it deletes them itself
            // when it finishes.
            transPicToTif(zoom2, xleft, xright, yleft, yright, PinXwidth, PinYwidth, PinXwidthTif, PinYwidthTif, strSaveDir);
            //拼图结束以后，删除临时目录下的所有文件
            if (saveYorN==false)
            {
                try
                {
                    // Each file is deleted on its own, and a failure on one file is swallowed so
                    // the loop goes on. If listing the folder fails, cleanup is skipped entirely.
                    DirectoryInfo TheFolder = new DirectoryInfo(strPicTempDir);
                    FileInfo[] fileArray = TheFolder.GetFiles("*.*");
                    int i = 0;
                    while (i < fileArray.Length)
                    {
                        FileInfo NextFile = fileArray[i];
                        if (File.Exists(strPicTempDir + "\\" + NextFile.Name))
                        {
                            try
                            {
                                File.Delete(strPicTempDir + "\\"+NextFile.Name);
                            }
                            catch
                            {
                            }
                        }
                        i = i + 1;
                    }
                }
                catch
                {
                }
            }

            
            // This cache file under the working directory is deleted if present, whatever the
            // value of saveYorN.
            if (File.Exists(System.Environment.CurrentDirectory + "\\daoglemap\\iecachedaogle.txt"))
            {
                File.Delete(System.Environment.CurrentDirectory + "\\daoglemap\\iecachedaogle.txt");
            }

        }
        /// <summary>
        /// Holds missing tile file names separated by two spaces. It grows across every PinTu call
        /// and is never reset.
        /// </summary>
        private string erroInfo="";
        /// <summary>
        /// Only the last character of this key is used, as the tile name prefix.
        /// </summary>
        private string picKey;
        private int zoom;
        private bool saveYorN;
        /// <param name="minX">合并图块的X左边界</param>
        /// <param name="minY">合并图块的Y下边界</param>
        /// <param name="maxX">合并图块的X右边界</param>
        /// <param name="maxY">合并图块的Y上边界</param>
        /// <param name="ix">合并图块的X方向列数</param>
        /// <param name="iy">合并图块的Y方向列数</param>
        /// <param name="strSaveDir">合并图块临时存放目录</param>
        /// <param name="strDirSource">图块源目录</param>

        private string PinTu(int minX, int minY, int maxX, int maxY, int ix, int iy, string strDirSource, string strSaveDir,string PicType)//创建大图片
        {
            // Converts the pixel range to tile columns and rows, 256 pixels per tile; maxX and
            // maxY are the first pixels past the canvas. Example: minX 300 and maxX 900 give
            // columns 1 to 3, and maxX 768 gives columns 1 to 2.
            int StartColumn = (int)Math.Floor(minX / 256.0);
            int StartRow = (int)Math.Floor(minY / 256.0);
            int EndColumn = (int)Math.Floor((maxX - 1) / 256.0);
            int EndRow = (int)Math.Floor((maxY - 1) / 256.0);
            int columnCount = EndColumn - StartColumn + 1; //列数
            int rowCount = EndRow - StartRow + 1;//行数

            // The canvas is exactly maxX-minX by maxY-minY pixels, so tiles that overhang its
            // edges are clipped when drawn.
            Bitmap newImage = new Bitmap(maxX - minX, maxY - minY);
            Graphics g = Graphics.FromImage(newImage);


            for (int i = StartColumn; i < StartColumn + columnCount; i++)//循环列
            {

                for (int j = StartRow; j < StartRow + rowCount; j++)//循环行
                {


                    // The tile name joins the key's last character, zoom, column and row with
                    // underscores. For example, a key ending in a, with zoom 5, column 3, row 7
                    // and type png, gives a_5_3_7.png.
                    string strDir = picKey.Substring(picKey.Length-1, 1) + "_" + zoom + "_" + i + "_" + j + "."+PicType;
                    if (File.Exists(strDirSource + "\\" + strDir))
                    {
                        Image imgSource = Image.FromFile((strDirSource + "\\" + strDir).Replace('\\', '/'));
                        // Offsetting by minX%256 shifts the first tile left so that pixel minX
                        // lands at 0. With minX 300, the first column is drawn at -44 and the next
                        // at 212.
                        g.DrawImage(imgSource, (i - StartColumn) * 256 - minX%256, (j - StartRow) * 256 - minY % 256);
                        imgSource.Dispose();

                    }
                    else
                    {
                        // A missing tile is only recorded here; its area keeps whatever the new
                        // bitmap held.
                        erroInfo=erroInfo+strDir+"  ";

                    }
                }
            }


            //计算行列号，写文件名称

                
            if (File.Exists(strSaveDir + "\\" + ix + "_" + iy + ".png"))
                File.Delete(strSaveDir + "\\" + ix + "_" + iy + ".png");
            // The file is named by cell index, not by pixel coordinates, and transPicToTif opens
            // the PNGs by this same i_j naming.
            newImage.Save((strSaveDir + "\\" + ix + "_" + iy + ".png").Replace('\\', '/'));

            g.Dispose();
            newImage.Dispose();
            return strSaveDir + "\\" + ix + "_" + iy + ".png";

        }
        private void pintoPng(int xleft, int xright, int yleft, int yright, int PinXwidth, int PinYwidth, string strPicTempDir, string strSaveDir, string picType)
        {
            // The count rounds up, so a partial last cell is kept. With xleft 0, xright 2500 and
            // PinXwidth 1000 there are 3 columns, and the last one is clipped to 2000–2500.
            int itransNumx = (int)Math.Ceiling((xright - xleft + 0.0) / PinXwidth);
            int itransNumy = (int)Math.Ceiling((yright - yleft + 0.0) / PinYwidth);

            for (int i = 0; i < itransNumx; i++)
            {
                int minX = xleft + i * PinXwidth;
                int maxX = xleft + (i + 1) * PinXwidth;
                if (i == itransNumx - 1) maxX = xright;
                for (int j = 0; j < itransNumy; j++)
                {
                    int minY = yleft + j * PinYwidth;
                    int maxY = yleft + (j + 1) * PinYwidth;
                    if (j == itransNumy - 1) maxY = yright;

                    PinTu(minX, minY, maxX, maxY, i, j, strPicTempDir, strSaveDir, picType);

                }

            }

        }

        private void transPicToTif(int zoom, int xleft, int xright, int yleft, int yright, int PinXwidth, int PinYwidth, int PinXwidthTif, int PinYwidthTif, string strSaveDir)
        {

            // The TIFF grid is counted the same way, but with the TIFF cell sizes.
            int itransNumx = (int)(Math.Ceiling((xright - xleft + 0.0) / PinXwidthTif));//源大png，切成tif图块的院子数量
            int itransNumy = (int)(Math.Ceiling((yright - yleft + 0.0) / PinYwidthTif));//列数
            Gdal.AllRegister();
            Driver gtiffDriver = Gdal.GetDriverByName("GTiff");
            for (int i = 0; i < itransNumx; i++)//行数
            {
                for (int j = 0; j < itransNumy; j++) //列数
                {



                    int tifPinTuxWidth = PinXwidthTif;
                    int tifPinTuyWidth = PinYwidthTif;
                    if (i == itransNumx - 1)
                    {
                        // The last TIFF column takes the remainder of the width: 2500 - 2*1000 =
                        // 500.
                        tifPinTuxWidth = (xright - xleft) - (itransNumx - 1) * PinXwidthTif;
                    }
                    if (j == itransNumy - 1)
                    {
                        tifPinTuyWidth = (yright - yleft) - (itransNumy - 1) * PinYwidthTif;
                    }

                    if (File.Exists(strSaveDir + "\\" + i + "_" + j + ".tif"))
                    {
                        File.Delete(strSaveDir + "\\" + i + "_" + j + ".tif");
                    }


                    // Any older file is deleted first. The new TIFF has four Byte bands sized to
                    // this cell.
                    Dataset dsMerge2 = gtiffDriver.Create(strSaveDir + "\\" + i + "_" + j + ".tif", tifPinTuxWidth, tifPinTuyWidth, 4, DataType.GDT_Byte, null);

                    // startix and endix are the PNG columns this TIFF column spans. When the
                    // TIFF's right edge falls exactly on a PNG boundary, the quotient is whole and
                    // endix drops by one. With both widths at 1000, TIFF 1 gives startix 1 and
                    // endix 2, which then becomes 1.
                    int startix = (int)Math.Floor((i * PinXwidthTif + 0.0) / PinXwidth);
                    int endix = (int)Math.Floor((((i + 1) * PinXwidthTif + 0.0) / PinXwidth));
                    if ((((i + 1) * PinXwidthTif + 0.0) / PinXwidth) == ((i + 1) * PinXwidthTif) / PinXwidth)
                    {
                        endix--;
                    }
                    if (i == itransNumx - 1)
                    {
                        // For the last TIFF column, the end comes from the total width instead.
                        // 2500/1000 gives 2, while an exact 3000/1000 would drop from 3 to 2.
                        endix = (int)Math.Floor((xright - xleft + 0.0) / PinXwidth);
                        if (((xright - xleft + 0.0) / PinXwidth) == Math.Floor((xright - xleft + 0.0) / PinXwidth))
                        {
                            endix--;
                        }

                    }

                    // Rows use the same start/end rules as columns, applied to the heights.
                    int startiy = (int)Math.Floor((j * PinYwidthTif + 0.0) / PinYwidth);
                    int endiy = (int)Math.Floor((((j + 1) * PinYwidthTif + 0.0) / PinYwidth));
                    if ((((j + 1) * PinYwidthTif + 0.0) / PinYwidth) == ((j + 1) * PinYwidthTif) / PinYwidth)
                    {
                        endiy--;
                    }
                    if (j == itransNumy - 1)
                    {
                        endiy = (int)Math.Floor((yright - yleft + 0.0) / PinYwidth);
                        if (((yright - yleft + 0.0) / PinYwidth) == Math.Floor((yright - yleft + 0.0) / PinYwidth))
                        {
                            endiy--;
                        }

                    }

                    for (int mPng = startix; mPng < endix + 1; mPng++)
                    {
                        for (int nPng = startiy; nPng < endiy + 1; nPng++)
                        {

                            Dataset dsPng = Gdal.Open(strSaveDir + "\\" + mPng + "_" + nPng + ".png", Access.GA_ReadOnly);
                            int PinTuxWidth = PinXwidth;
                            int xblock = 0;
                            int yblock = 0;

                            // PinTuxWidth is the number of this PNG's columns that are copied, and
                            // xblock is the first of them. When the widths differ, the start PNG
                            // skips PinXwidth - ((mPng+1)*PinXwidth % PinXwidthTif) columns and
                            // keeps the rest.
                            if (mPng == startix)
                            {
                                if (PinXwidth == PinXwidthTif)
                                {
                                }
                                else
                                {
                                    PinTuxWidth = PinTuxWidth - (PinXwidth - (mPng + 1) * PinXwidth % PinXwidthTif);
                                    xblock = PinXwidth - (mPng + 1) * PinXwidth % PinXwidthTif;
                                }
                            }
                            if (mPng == endix)
                            {
                                if (i == itransNumx - 1)
                                {
                                    // In the last TIFF column, the PNG part past xright-xleft is
                                    // trimmed. With width 2500 and mPng 2, this gives 1000 - (3000
                                    // - 2500) = 500.
                                    PinTuxWidth = PinTuxWidth - ((mPng + 1) * PinXwidth - ((xright - xleft)));
                                }
                                else
                                {
                                    if (PinXwidth == PinXwidthTif)
                                    {
                                    }
                                    else
                                    {
                                        PinTuxWidth = PinTuxWidth - ((mPng + 1) * PinXwidth % PinXwidthTif);
                                    }
                                }
                            }
                            int PinTuyWidth = PinYwidth;
                            if (nPng == startiy)
                            {
                                if (PinYwidth == PinYwidthTif)
                                {
                                }
                                else
                                {
                                    PinTuyWidth = PinTuyWidth - (PinYwidth - (nPng + 1) * PinYwidth % PinYwidthTif);
                                    // yblock is the first PNG row copied, found the same way as
                                    // xblock.
                                    yblock = PinYwidth - (nPng + 1) * PinYwidth % PinYwidthTif;
                                }
                            }
                            if (nPng == endiy)
                            {
                                if (j == itransNumy - 1)
                                {
                                    PinTuyWidth = PinTuyWidth - ((nPng + 1) * PinYwidth - ((yright - yleft)));
                                }
                                else
                                {
                                    if (PinYwidth == PinYwidthTif)
                                    {
                                    }
                                    else
                                    {
                                        PinTuyWidth = PinTuyWidth - ((nPng + 1) * PinYwidth % PinYwidthTif);
                                    }
                                }

                            }
                          
                            // Bands 1–3 are copied row by row from the same-numbered PNG band into
                            // an int buffer, which is why the pixel spacing is 4 bytes and the
                            // line spacing is 4*PinTuxWidth. Band 4 is filled with 255.
                            for (int p = 1; p < 5; p++)
                            {
                                int[] pPng = new int[PinTuxWidth];
                                int[] pnPng = new int[] { p };
                                for (int n = 0; n < PinTuyWidth; ++n)
                                {
                                    if (p == 4)
                                    {
                                        for (int ni = 0; ni < pPng.Length; ++ni)
                                        {
                                            pPng[ni] = 255;
                                        }
                                    }
                                    else
                                    {
                                        dsPng.ReadRaster(xblock, yblock + n, PinTuxWidth, 1, pPng, PinTuxWidth, 1, 1, pnPng, 4, 4 * PinTuxWidth, 1);
                                    }

                                    // The destination column is the PNG's start relative to the
                                    // TIFF's start, clamped to 0 for a PNG that begins left of
                                    // this TIFF. With equal widths mPng equals i, so it is 0.
                                    int startixX = mPng * PinXwidth - i * PinXwidthTif;
                                    if (startixX < 0)
                                    {
                                        startixX = 0;
                                    }
                                    int startiyY = nPng * PinYwidth - j * PinYwidthTif;
                                    if (startiyY < 0)
                                    {
                                        startiyY = 0;
                                    }

                                    dsMerge2.WriteRaster(startixX, startiyY + n, PinTuxWidth, 1, pPng, PinTuxWidth, 1, 1, pnPng, 4, 4 * PinTuxWidth, 1);
                                }
                            }
                            // The projection and transform depend only on i, j, xleft, yleft and
                            // zoom, so every PNG pass writes the same values to this TIFF.
                            string wkt = "PROJCS[\"Popular Visualisation CRS / Mercator\",GEOGCS[\"Popular Visualisation CRS\",DATUM[\"Popular_Visualisation_Datum\",SPHEROID[\"Popular_Visualisation_Sphere\",6378137.0,0.0]],PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]],PROJECTION[\"Mercator_1SP\"],PARAMETER[\"false_easting\",0.0],PARAMETER[\"false_northing\",0.0],PARAMETER[\"central_meridian\",0.0],PARAMETER[\"scale_factor\",1.0],UNIT[\"Meter\",1.0]]";
                            dsMerge2.SetProjection(wkt);
                            double[] padfTransform = new double[6];
                            // These convert pixel xleft,yleft into Mercator metres. The world
                            // spans 2^zoom*256 pixels across 2*20037508.343 m centred on 0, with y
                            // growing down from the north edge. per is metres per pixel, about
                            // 156543.03 at zoom 0.
                            double minLong = xleft * 20037508.343 * 2 / (Math.Pow(2, zoom) * 256) - 20037508.343;
                            double minlat = 20037508.343 - yleft * 20037508.343 * 2 / (Math.Pow(2, zoom) * 256);
                            double per = 40075016.686 / (Math.Pow(2, zoom) * 256);
                            // Each TIFF's origin is moved by the pixels of the cells before it,
                            // times per.
                            padfTransform[0] = minLong + (i * PinXwidthTif * per);
                            padfTransform[1] = per;
                            padfTransform[2] = 0;
                            padfTransform[3] = minlat - (j * PinYwidthTif * per);
                            padfTransform[4] = 0;
                            // The pixel height is negative because raster rows run southward.
                            padfTransform[5] = per * -1;
                            dsMerge2.SetGeoTransform(padfTransform);
                            dsPng.Dispose();


                        }

                    }

                    // Disposing closes the dataset, which lets GDAL finish writing the TIFF.
                    dsMerge2.Dispose();



                }
            }
            gtiffDriver.Dispose();

            // The PNGs are deleted using the same grid count that pintoPng used to create them.
            for (int i = 0; i < (int)Math.Ceiling((xright - xleft + 0.0) / PinXwidth); i++)
            {
                for (int j = 0; j < (int)Math.Ceiling((yright - yleft + 0.0) / PinYwidth); j++)
                {
                    if (File.Exists(strSaveDir + "\\" + i + "_" + j + ".png"))
                    {
                        File.Delete(strSaveDir + "\\" + i + "_" + j + ".png");
                    }
                }
            }
        }
    }
}
