using System.Collections.Generic;

namespace DradeTra.VM.Base
{
    /// <summary>
    /// A message shown by ToastModel, with the titles of the buttons that close it.
    /// </summary>
    public class Toast
    {
        public Toast(ToastType type, string title, string details, IReadOnlyList<string> buttons = null)
        {
            Type = type;
            Title = title;
            Details = details;
            Buttons = buttons;
        }

        public ToastType Type { get; }

        public string Title { get; }

        public string Details { get; }

        public IReadOnlyList<string> Buttons { get; }
    }
}
