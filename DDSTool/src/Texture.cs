namespace SerzTools
{
    /// <summary>
    /// One texture of a texture group: its name, its size and its mip levels, largest first.
    /// </summary>
    public class Texture
    {
        #region Private Variables
        private uint width;
        private uint height;
        private string name;
        private DDSMipMap[] ddsMipMaps;
        #endregion

        #region Properities
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public DDSMipMap[] DDSMipMaps
        {
            get { return ddsMipMaps; }
            set { ddsMipMaps = value; }
        }
        #endregion

        public Texture(uint width, uint height, string name)
        {
            this.width = width;
            this.height = height;
            this.name = name;
        }
    }
}
