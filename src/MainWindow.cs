using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace TremendoMemoryLeak
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {        
        public ObservableCollection<Datos> Hmis { get; } = new ObservableCollection<Datos>(); // Colección de datos a mostrar
        private Timer timer;

        /// <summary>
        /// Constructor      
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Fires first after 1000 ms, then every 1000 ms; the field keeps the Timer reachable
            // so it is not collected, and it is disposed when the window closes.
            timer = new Timer(ActualizacionUI_Tick, null, 1000, 1000); // Timer para simular la recarga de detos
            Closed += (s, e) => timer.Dispose();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Función para simular la recarga de datos.
        /// </summary>
        /// <param name="data">Estado del timer, no se usa</param>
        private void ActualizacionUI_Tick(object data)
        {
            // Datos a mostrar
            Datos HmiH1 = new Datos { Dato1 = "1", Dato2 = "2" };
            Datos HmiBQ1 = new Datos { Dato1 = "1", Dato2 = "2" };
            Datos HmiBQ2 = new Datos { Dato1 = "1", Dato2 = "2" };

            // The timer callback runs on a thread-pool thread, so collection and brush changes are
            // marshalled to the UI thread; Invoke blocks the timer thread until the UI work
            // finishes.
            Dispatcher.Invoke(() =>
            {
                // Brushes are created on the UI thread because a SolidColorBrush is a
                // DispatcherObject tied to the thread that made it.
                HmiH1.Estado = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF5DC75D"));
                HmiBQ1.Estado = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF5DC75D"));
                HmiBQ2.Estado = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF5DC75D"));

                // Limpia para no generar más memoria
                Hmis.Clear(); 
                Hmis.Add(HmiH1);
                Hmis.Add(HmiBQ1);
                Hmis.Add(HmiBQ2);
                // Hmis is get-only, so this event never carries a new instance.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Hmis)));
            });
        }
    }

    public class Datos : INotifyPropertyChanged
    {
        public Brush Estado { get; set; }
        public string Dato1 { get; set; } //Dato1 y Dato2 son string de prueba
        public string Dato2 { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
