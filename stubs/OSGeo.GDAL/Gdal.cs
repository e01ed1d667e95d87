// Replacement for GDAL's C# binding (OSGeo.GDAL), which no package registry here serves.
// It holds only the members that CalleRex calls and hands the real work on to Debian's GDAL
// library (package libgdal32) through P/Invoke of GDAL's C API. File names are passed on
// with '/' for '\', since the callers build them with backslashes as on Windows.
namespace OSGeo.GDAL
{
    using System;
    using System.Runtime.InteropServices;

    public enum Access
    {
        GA_ReadOnly = 0
    }

    public enum DataType
    {
        GDT_Byte = 1
    }

    internal static class Native
    {
        private const string Lib = "libgdal.so.32";

        public const int GF_Read = 0;

        public const int GF_Write = 1;

        public const int GDT_Int32 = 5;

        [DllImport(Lib)]
        public static extern void GDALAllRegister();

        [DllImport(Lib)]
        public static extern IntPtr GDALGetDriverByName(string name);

        [DllImport(Lib)]
        public static extern IntPtr GDALOpen(string fileName, int access);

        [DllImport(Lib)]
        public static extern IntPtr GDALCreate(IntPtr driver, string fileName, int xSize, int ySize, int bands, int type, string[] options);

        [DllImport(Lib)]
        public static extern int GDALGetRasterXSize(IntPtr dataset);

        [DllImport(Lib)]
        public static extern int GDALGetRasterYSize(IntPtr dataset);

        [DllImport(Lib)]
        public static extern int GDALGetRasterCount(IntPtr dataset);

        [DllImport(Lib)]
        public static extern int GDALDatasetRasterIO(IntPtr dataset, int rwFlag, int xOff, int yOff, int xSize, int ySize, int[] buffer, int bufXSize, int bufYSize, int bufType, int bandCount, int[] bandMap, int pixelSpace, int lineSpace, int bandSpace);

        [DllImport(Lib)]
        public static extern int GDALSetProjection(IntPtr dataset, string wkt);

        [DllImport(Lib)]
        public static extern int GDALSetGeoTransform(IntPtr dataset, double[] transform);

        [DllImport(Lib)]
        public static extern void GDALClose(IntPtr dataset);

        public static string FileName(string name)
        {
            return name.Replace('\\', '/');
        }

        public static IntPtr Check(IntPtr handle, string what)
        {
            if (handle == IntPtr.Zero)
            {
                throw new ApplicationException("GDAL: " + what);
            }
            return handle;
        }
    }

    public static class Gdal
    {
        public static void AllRegister()
        {
            Native.GDALAllRegister();
        }

        public static Driver GetDriverByName(string name)
        {
            return new Driver(Native.Check(Native.GDALGetDriverByName(name), name));
        }

        public static Dataset Open(string fileName, Access access)
        {
            string path = Native.FileName(fileName);
            return new Dataset(Native.Check(Native.GDALOpen(path, (int)access), path));
        }
    }

    public class Driver : IDisposable
    {
        private readonly IntPtr handle;

        internal Driver(IntPtr handle)
        {
            this.handle = handle;
        }

        public Dataset Create(string fileName, int xSize, int ySize, int bands, DataType type, string[] options)
        {
            string path = Native.FileName(fileName);
            return new Dataset(Native.Check(Native.GDALCreate(this.handle, path, xSize, ySize, bands, (int)type, options), path));
        }

        // A driver belongs to GDAL's driver manager: there is nothing to free.
        public void Dispose()
        {
        }
    }

    public class Dataset : IDisposable
    {
        private IntPtr handle;

        internal Dataset(IntPtr handle)
        {
            this.handle = handle;
        }

        public int RasterXSize
        {
            get { return Native.GDALGetRasterXSize(this.handle); }
        }

        public int RasterYSize
        {
            get { return Native.GDALGetRasterYSize(this.handle); }
        }

        public int RasterCount
        {
            get { return Native.GDALGetRasterCount(this.handle); }
        }

        public void ReadRaster(int xOff, int yOff, int xSize, int ySize, int[] buffer, int bufXSize, int bufYSize, int bandCount, int[] bandMap, int pixelSpace, int lineSpace, int bandSpace)
        {
            this.RasterIO(Native.GF_Read, xOff, yOff, xSize, ySize, buffer, bufXSize, bufYSize, bandCount, bandMap, pixelSpace, lineSpace, bandSpace);
        }

        public void WriteRaster(int xOff, int yOff, int xSize, int ySize, int[] buffer, int bufXSize, int bufYSize, int bandCount, int[] bandMap, int pixelSpace, int lineSpace, int bandSpace)
        {
            this.RasterIO(Native.GF_Write, xOff, yOff, xSize, ySize, buffer, bufXSize, bufYSize, bandCount, bandMap, pixelSpace, lineSpace, bandSpace);
        }

        private void RasterIO(int rwFlag, int xOff, int yOff, int xSize, int ySize, int[] buffer, int bufXSize, int bufYSize, int bandCount, int[] bandMap, int pixelSpace, int lineSpace, int bandSpace)
        {
            if (Native.GDALDatasetRasterIO(this.handle, rwFlag, xOff, yOff, xSize, ySize, buffer, bufXSize, bufYSize, Native.GDT_Int32, bandCount, bandMap, pixelSpace, lineSpace, bandSpace) != 0)
            {
                throw new ApplicationException("GDAL: RasterIO failed");
            }
        }

        /// <summary>
        /// The OSGeo binding's SetProjection returns GDAL's CPLErr code. This stub returns void and
        /// drops the code that GDALSetProjection gives, and SetGeoTransform below does the same
        /// with GDALSetGeoTransform.
        /// </summary>
        public void SetProjection(string wkt)
        {
            Native.GDALSetProjection(this.handle, wkt);
        }

        public void SetGeoTransform(double[] transform)
        {
            Native.GDALSetGeoTransform(this.handle, transform);
        }

        public void Dispose()
        {
            if (this.handle != IntPtr.Zero)
            {
                Native.GDALClose(this.handle);
                this.handle = IntPtr.Zero;
            }
        }
    }
}
