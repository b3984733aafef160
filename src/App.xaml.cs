using System.Windows;

namespace TremendoMemoryLeak
{
    public partial class App : Application
    {
    }
}
