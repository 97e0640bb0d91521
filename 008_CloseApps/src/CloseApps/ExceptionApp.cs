using System.Windows.Media.Imaging;
using CloseApp;

namespace CloseApps
{
    /// <summary>
    /// A program picked for the exclude list; its icon is kept in the image store.
    /// </summary>
    public class ExceptionApp
    {
        public ExcludeApp App { get; private set; }

        public void AddExceptionApp(string appId, string appName, string filePath, BitmapSource icon)
        {
            App = new ExcludeApp
            {
                AppID = appId,
                AppName = appName,
                FilePath = filePath,
                IconPath = icon != null ? ExcludeAppsStore.saveImageToStore(icon) : null,
            };
        }
    }
}
