namespace TEntradaSalida.Properties
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TEntradaSalida.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static System.Drawing.Icon Huellaksk
        {
            get
            {
                return ((System.Drawing.Icon)(ResourceManager.GetObject("Huellaksk", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap Logo_Solo
        {
            get
            {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Logo Solo", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap Vidrio
        {
            get
            {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Vidrio", resourceCulture)));
            }
        }
    }
}
