/*
 * Holds one ad's numeric ID, name and banner type as a plain serializable record; each property
 * just reads or writes its backing field, with no checks or defaults set.
 */
using System;

namespace Selsano.IMDB.Client
{
    [Serializable]
    public class AdInfo
    {
        #region Properties
        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public BannerTypes AdType
        {
            get { return adType; }
            set { adType = value; }
        }

        #endregion
        #region Fields
        private int id;
        private string name;
        private BannerTypes adType;
        #endregion
    }
}
