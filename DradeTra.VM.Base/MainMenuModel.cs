/*
 * Main menu view model. It builds one BoardItemModel per board in the suite, selects the first
 * one, and exposes the product name and version read from the executing assembly, along with an
 * icon and a fixed website link.
 */
namespace DradeTra.VM.Base
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using DradeTra.Model.Entities;
    using DradeTra.Model.Utils;
    using Model.Core;

    public class MainMenuModel<ImageSource> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IReadOnlyList<BoardItemModel<ImageSource>> Items { get; }

        public BoardItemModel<ImageSource> SelectedItem
        {
            get => selectedItem;

            set
            {
                if (selectedItem == value)
                    return;

                // A null assignment is ignored while the current item is still in Items, so a UI
                // clearing its selection cannot leave the menu without a selected board.
                if (value == null && Items.Contains(selectedItem))
                    return;

                selectedItem = value;
                NotifyPropertyChanged(nameof(SelectedItem));
            }
        }

        public bool IsLogoVisible => true;

        public string ProductName => assembly.GetProductString();

        public string ProductVersion => assembly.GetVersion().ToString();

        public ImageSource TareIcon => imageFetcher.GetImage(ImageName.IconTare);

        public string WebsiteLink => "https://www.vendor.example/";

        /// <summary>
        /// GetExecutingAssembly returns the assembly that contains this class, not the
        /// application's entry assembly, so the name and version come from this library.
        /// </summary>
        private readonly System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

        private readonly BoardSuite suite;
        private readonly IImageFetcher<ImageSource> imageFetcher;
        private BoardItemModel<ImageSource> selectedItem;

        public MainMenuModel(BoardSuite suite, IImageFetcher<ImageSource> imageFetcher)
        {
            this.suite = suite;
            this.imageFetcher = imageFetcher;
            // ToArray takes a snapshot, so boards added to the suite later do not appear in Items.
            Items = suite.Boards.Select(x => new BoardItemModel<ImageSource>(x, imageFetcher)).ToArray();
            // With no boards, FirstOrDefault returns null, which equals the initial selectedItem,
            // so the setter returns and raises no notification.
            SelectedItem = Items.FirstOrDefault();
        }

        private void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
