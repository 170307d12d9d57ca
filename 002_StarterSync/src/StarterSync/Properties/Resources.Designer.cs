namespace Starter.Sync.Properties
{
    /// <summary>
    ///   Recursos (ícones da bandeja) do StarterSync
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Starter.Sync.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Icon sync_active => (global::System.Drawing.Icon)ResourceManager.GetObject("sync_active");

        internal static global::System.Drawing.Icon sync_deactive => (global::System.Drawing.Icon)ResourceManager.GetObject("sync_deactive");
    }
}
