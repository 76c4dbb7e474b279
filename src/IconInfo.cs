/*
 * Plain holder for seven icon settings, each with a getter and setter that store and return the
 * value as given with no checks. Unset strings are null, the flag is false and the numbers are
 * zero.
 */
namespace DataManager
{
    public class IconInfo
    {
        private string padFile;

        private bool autoComplete;
        private string clientDisplay;
        private string imageName;

        /// <summary>
        /// Position and width are whole numbers. There is no height value, so only the width is
        /// available from this object.
        /// </summary>
        private int x;
        private int y;
        private int width;
        public string getPadFile()
        {
            return padFile;
        }

        public void setPadFile(string padFile)
        {
            this.padFile = padFile;
        }

        public bool isAutoComplete()
        {
            return autoComplete;
        }

        public void setAutoComplete(bool autoComplete)
        {
            this.autoComplete = autoComplete;
        }
        public string getClientDisplay()
        {
            return clientDisplay;
        }

        public void setClientDisplay(string clientDisplay)
        {
            this.clientDisplay = clientDisplay;
        }


        public string getImageName()
        {
            return imageName;
        }

        public void setImageName(string imageName)
        {
            this.imageName = imageName;
        }

        public int getX()
        {
            return x;
        }

        public void setX(int x)
        {
            this.x = x;
        }

        public int getY()
        {
            return y;
        }

        public void setY(int y)
        {
            this.y = y;
        }

        public int getWidth()
        {
            return width;
        }

        public void setWidth(int width)
        {
            this.width = width;
        }
    }
}
