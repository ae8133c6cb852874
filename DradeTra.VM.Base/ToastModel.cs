/*
 * Keeps a list of toasts and shows the newest one through bindable properties, raising
 * PropertyChanged on each change. Show adds a toast and, for a positive delay, removes it again
 * after that delay. Each button built for the shown toast removes that toast when it runs. Every
 * add or remove goes through UpdateUI, which shows placeholder text and hides the toast when the
 * list is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;


namespace DradeTra.VM.Base
{
  public class ToastModel : INotifyPropertyChanged
  {
    #region Private

    /// <summary>
    /// Toasts in arrival order. The last one is displayed, so an older toast reappears once the
    /// newer ones are removed.
    /// </summary>
    private readonly List<Toast> toasts = new List<Toast>();
    
    #region Title text

    private string titleText;

    public string TitleText
    {
      get { return titleText; }
      private set
      {
        titleText = value;
        NotifyPropertyChanged(nameof(TitleText));
      }
    }

    #endregion

    #region Title color

    private Rgba titleColor;

    public Rgba TitleColor
    {
      get { return titleColor; }
      private set
      {
        titleColor = value;
        NotifyPropertyChanged(nameof(TitleColor));
      }
    }

    #endregion
    
    #region Details text

    private string detailsText;

    public string DetailsText
    {
      get { return detailsText; }
      private set
      {
        detailsText = value;
        NotifyPropertyChanged(nameof(DetailsText));
      }
    }

    #endregion

    #region Is visible

    private bool isVisible;

    public bool IsVisible
    {
      get { return isVisible; }
      private set
      {
        isVisible = value;
        NotifyPropertyChanged(nameof(IsVisible));
      }
    }

    #endregion

    #region Buttons

    private IReadOnlyList<ToastButtonModel> buttons;

    public IReadOnlyList<ToastButtonModel> Buttons
    {
      get { return buttons; }
      private set
      {
        buttons = value;
        NotifyPropertyChanged(nameof(Buttons));
      }
    }

    #endregion

    #endregion

    #region Construction

    public ToastModel()
    {
      // Starts with the empty-state values, so bindings get placeholder text and IsVisible false.
      UpdateUI();
    }

    #endregion

    #region Public

    public event PropertyChangedEventHandler PropertyChanged;

    public async void Show(Toast toast, TimeSpan delay)
    {
      if (toast == null)
      {
        throw new ArgumentNullException(nameof(toast));
      }

      toasts.Add(toast);
      UpdateUI();
      
      // A zero or negative delay leaves the toast up until one of its buttons removes it.
      if (delay.TotalSeconds > 0)
      {
        await Task.Delay(delay);
        // Remove returns false when a button already took the toast out, so the refresh is
        // skipped.
        if (toasts.Remove(toast))
        {
          UpdateUI();
        }
      }
    }

    #endregion

    #region Private

    private void UpdateUI()
    {
      if (toasts.Count == 0)
      {
        TitleText = "No news";
        DetailsText = "You will see them here";
        TitleColor = RgbaExtensions.NeutralColor;
        Buttons = null;
        IsVisible = false;
        return;
      }
      
      // Example: after showing A then B, B is displayed; removing B displays A again.
      var toast = toasts.Last();
      
      TitleText = toast.Title;
      DetailsText = toast.Details;
      TitleColor = toast.Type.GetColor();
      // Each callback captures this toast, so it removes only its own entry even if another toast
      // is on top by then. Buttons is null when the toast has no buttons.
      Buttons = toast.Buttons?.Select(x => new ToastButtonModel(x, () =>
      {
        if (toasts.Remove(toast))
        {
          UpdateUI();
        }
      }))
      .ToList();
      IsVisible = true;
    }

    private void NotifyPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
