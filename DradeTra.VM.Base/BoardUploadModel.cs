/*
 * Backs the upload-setup button for one board. Command runs UploadAsync, which sets isUploading so
 * that IsEnabled turns false, and awaits board.SendPropertiesAsync. It then clears the flag and
 * raises Uploaded with whether the send finished without throwing. Board Status and IsSetupChanged
 * changes are posted to the SynchronizationContext captured at construction and re-raised as
 * IsEnabled, or as Icon, Foreground and Background.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DradeTra.Model.Core;
using DradeTra.Model.Entities;
using DradeTra.VM.Core;
using QuateDex.Base;

namespace DradeTra.VM.Base
{
    public class BoardUploadModel<ImageSource> : INotifyPropertyChanged
    {
        public event BoardUploadedEventHandler Uploaded;
        public event PropertyChangedEventHandler PropertyChanged;

        readonly BoardItem board;

        readonly IImageFetcher<ImageSource> imageFetcher;
        readonly SynchronizationContext syncContext;

        bool isUploading;

        public ICommand Command
        {
            get;
            private set;
        }

        public string Title
        {
            get => "Upload setup";
        }

        public string Detail
        {
            get => board.Title;
        }

        public bool IsEnabled
        {
            // Both conditions must hold: the board is Working and no upload is pending, which also
            // blocks starting a second upload while one runs.
            get => isUploading == false && board.Status is BoardItemStatus.Working;
        }

        public Rgba Foreground
        {
            get
            {
                // An unchanged setup shows black on the brand color; a changed setup shows white
                // on the destructive color.
                if (board.IsSetupChanged == false)
                {
                    return Rgba.Black;
                }

                return Rgba.White;
            }
        }

        public Rgba Background
        {
            get
            {
                if (board.IsSetupChanged == false)
                {
                    return RgbaExtensions.BrandColor;
                }

                return RgbaExtensions.DestructiveColor;
            }
        }

        public ImageSource Icon
        {
            get
            {
                // On Linux the save icon is fetched without a tint color; on other platforms its
                // tint follows IsSetupChanged.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    return imageFetcher.GetImage(ImageName.IconSave);
                }

                return imageFetcher.GetImage(ImageName.IconSave, board.IsSetupChanged ? Rgba.White : Rgba.Black);
            }
        }


        public BoardUploadModel(BoardItem board, IImageFetcher<ImageSource> imageFetcher)
        {
            this.board = board;
            this.imageFetcher = imageFetcher;
            this.board.PropertyChanged += Board_PropertyChanged;
            this.syncContext = SynchronizationContext.Current;

            Command = new RelayCommand(async (obj) => { await UploadAsync(); });
        }

        async Task UploadAsync()
        {
            isUploading = true;
            NotifyPropertyChanged("IsEnabled");
            var uploaded = false;

            try
            {
                await board.SendPropertiesAsync();
                uploaded = true;
            }
            catch
            {
                uploaded = false;
            }

            // Reset after either outcome, so the button re-enables if the board is still Working.
            isUploading = false;
            NotifyPropertyChanged("IsEnabled");
            Uploaded?.Invoke(this, new BoardUploadedEventArgs(uploaded));
        }

        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        void Board_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Status")
            {
                syncContext.Post((state) => NotifyPropertyChanged("IsEnabled"), null);
                return;
            }

            if (e.PropertyName == "IsSetupChanged")
            {
                syncContext.Post((state) =>
                {
                    NotifyPropertyChanged("Icon");
                    NotifyPropertyChanged("Foreground");
                    NotifyPropertyChanged("Background");
                }, null);
            }
        }
    }
}
