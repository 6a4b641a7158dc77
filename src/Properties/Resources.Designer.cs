namespace RevShifter_Setting_Tool.Properties
{
    using System.Drawing;
    using System.Resources;

    /// <summary>
    /// Serves the images kept in Properties\Resources.resx.
    /// </summary>
    internal class Resources
    {
        static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("RevShifter_Setting_Tool.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static Bitmap GalnoRo_logo1920
        {
            get
            {
                return (Bitmap)ResourceManager.GetObject("GalnoRo_logo1920");
            }
        }
    }
}
