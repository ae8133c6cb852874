namespace QuateDex.Base.Core
{
    /// <summary>
    /// Values follow the USB HID keyboard usage table; they count up in order from None, so
    /// inserting a member shifts every key after it.
    /// </summary>
    public enum KeyboardHidKey
    {
        None = 0x00,         ///< None
        RollOver,            ///< Roll Over
        PostFail,            ///< Post Fail
        Undefined,           ///< Undefined
        A,                   ///< A
        B,                   ///< B
        C,                   ///< C
        D,                   ///< D
        E,                   ///< E
        F,                   ///< F
        G,                   ///< G
        H,                   ///< H
        I,                   ///< I
        J,                   ///< J
        K,                   ///< K
        L,                   ///< L
        M,                   ///< M
        N,                   ///< N
        O,                   ///< O
        P,                   ///< P
        Q,                   ///< Q
        R,                   ///< R
        S,                   ///< S
        T,                   ///< T
        U,                   ///< U
        V,                   ///< V
        W,                   ///< W
        X,                   ///< X
        Y,                   ///< Y
        Z,                   ///< Z
        D1,                  ///< 1
        D2,                  ///< 2
        D3,                  ///< 3
        D4,                  ///< 4
        D5,                  ///< 5
        D6,                  ///< 6
        D7,                  ///< 7
        D8,                  ///< 8
        D9,                  ///< 9
        D0,                  ///< 0
        Enter,               ///< Enter
        Escape,              ///< Escape
        Back,                ///< Back
        Tab,                 ///< Tab
        Space,               ///< Space
        Minus,               ///< -
        Plus,                ///< +
        LeftBrace,           ///< [
        RightBrace,          ///< ]
        Backslash,           ///< Backslash
        Tilde,               ///< ~
        Semicolon,           ///< Semicolon
        Quotes,              ///< Quotes
        Grave,               ///< Grave
        Comma,               ///< Comma
        Dot,                 ///< Dot
        Question,            ///< Question
        CapsLock,            ///< Caps Lock
        F1,                  ///< F1
        F2,                  ///< F2
        F3,                  ///< F3
        F4,                  ///< F4
        F5,                  ///< F5
        F6,                  ///< F6
        F7,                  ///< F7
        F8,                  ///< F8
        F9,                  ///< F9
        F10,                 ///< F10
        F11,                 ///< F11
        F12,                 ///< F12
        PrintScreen,         ///< Print Screen
        ScrollLock,          ///< Scroll Lock
        Pause,               ///< Pause
        Insert,              ///< Insert
        Home,                ///< Home
        PageUp,              ///< Page Up
        Delete,              ///< Delete
        End,                 ///< End
        PageDown,            ///< Page Down
        Right,               ///< Right
        Left,                ///< Left
        Down,                ///< Down
        Up,                  ///< Up

        /// <summary>
        /// Modifiers restart at 224 as in the HID table, leaving a gap after Up that later entries
        /// must not fill by accident.
        /// </summary>
        LeftCtrl = 224,      ///< Left Ctrl
        LeftShift,           ///< Left Shift
        LeftAlt,             ///< Left Alt
        LeftMeta,            ///< Left Meta
        RightCtrl,           ///< Right Ctrl
        RightShift,          ///< Right Shift
        RightAlt,            ///< Right Alt
        RightMeta            ///< Right Meta
    };

}
