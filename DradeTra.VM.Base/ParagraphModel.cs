using System.ComponentModel;
using System.Windows.Input;

namespace DradeTra.VM.Base
{
    /// <summary>
    /// One bindable line of a board screen: title, detail, tinted icon and an optional command.
    /// </summary>
    public class ParagraphModel<ImageSource> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly IImageFetcher<ImageSource> imageFetcher;
        private string title;
        private string detail;
        private ImageName iconName;
        private Rgba iconColor = Rgba.Black;
        private bool isEnabled = true;
        private bool isVisible = true;
        private ICommand command;

        public ParagraphModel(IImageFetcher<ImageSource> imageFetcher)
        {
            this.imageFetcher = imageFetcher;
        }

        public ImageSource Icon => imageFetcher.GetImage(iconName, iconColor);

        public string Title
        {
            get => title;
            set
            {
                title = value;
                NotifyPropertyChanged(nameof(Title));
            }
        }

        public string Detail
        {
            get => detail;
            set
            {
                detail = value;
                NotifyPropertyChanged(nameof(Detail));
            }
        }

        public ImageName IconName
        {
            get => iconName;
            set
            {
                iconName = value;
                NotifyPropertyChanged(nameof(IconName));
                NotifyPropertyChanged(nameof(Icon));
            }
        }

        public Rgba IconColor
        {
            get => iconColor;
            set
            {
                iconColor = value;
                NotifyPropertyChanged(nameof(IconColor));
                NotifyPropertyChanged(nameof(Icon));
            }
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                NotifyPropertyChanged(nameof(IsEnabled));
            }
        }

        public bool IsVisible
        {
            get => isVisible;
            set
            {
                isVisible = value;
                NotifyPropertyChanged(nameof(IsVisible));
            }
        }

        public ICommand Command
        {
            get => command;
            set
            {
                command = value;
                NotifyPropertyChanged(nameof(Command));
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
