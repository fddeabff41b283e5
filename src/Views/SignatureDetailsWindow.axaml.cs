using Avalonia.Controls;
using Avalonia.Interactivity;


namespace UapkiClient.Views
{
    /// <summary>
    /// Окно с отображением детальной информации о подписи в формате JSON.
    /// Позволяет просматривать полную информацию о подписи и сохранять её в файл.
    /// </summary>
    public partial class SignatureDetailsWindow : Window
    {
        /// <summary>
        /// Создает новое окно деталей подписи.
        /// </summary>
        public SignatureDetailsWindow()
        {
            // Loads the markup, whose compiled bindings expect a SignatureDetailsViewModel as
            // DataContext; both buttons pass this window to their commands.
            InitializeComponent();
        }
    }
}
