using System.Windows;

namespace CI.Tray
{
    public partial class App : Application 
    {
    }
}
