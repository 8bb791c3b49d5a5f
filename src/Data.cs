/*
 * Holds persisted application settings (a window handle, log viewer position and size, a splitter
 * position and an update record), saved and loaded through Toolkit.Serializable under ".dat".
 */
using System;
using System.Drawing;

namespace prirolor
{
    public class Data : Toolkit.Serializable, ICloneable
    {
        public long WindowHandle = 0;

        public Point LogViewerLocation = new Point(100, 100);
        public Size LogViewerSize = new Size(476, 380);

        public int StatusMonitorSplitter = 144;

        public Toolkit.Updater.Data.UpdateRecord UpdateRecord =
            new Toolkit.Updater.Data.UpdateRecord();

        public void Serialize()
        {
            Serialize(".dat");
        }

        /// <summary>
        /// Any exception while loading yields a fresh instance carrying the default values above,
        /// so callers never receive null.
        /// </summary>
        public static Data Deserialize()
        {
            try
            {
                return Toolkit.Serializable.Deserialize<Data>(".dat");
            }
            catch
            {
                return new Data();
            }
        }

        /// <summary>
        /// Shallow copy: the clone shares the same UpdateRecord object with the original, so
        /// changes made through either affect both.
        /// </summary>
        public Data Clone()
        {
            return (Data)MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
