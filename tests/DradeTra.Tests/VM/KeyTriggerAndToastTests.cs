/*
 * Exercises KeyTriggerModel and ToastModel without the suite fixture. The trigger tests check
 * target selection, the key list, limits and delay against the KeyTrigger the model holds,
 * counting TriggerChanged events. The toast test drives ToastModel on the UI thread, stacking
 * toasts, closing them by button or delay, and catching the exception an async void Show throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DradeTra.Tests.Model;
using DradeTra.VM.Base;
using QuateDex.Base.Board;
using QuateDex.Base.Tools;
using Xunit;

namespace DradeTra.Tests.VM
{
    public class KeyTriggerAndToastTests
    {
        private static readonly UiThread Ui = UiThread.Instance;

        /// <summary>
        /// Builds a model, counts TriggerChanged events while checking the sender is the model, and
        /// assigns a trigger with six empty key slots and MaxValue 10; the returned counter reads
        /// the live count and already includes that assignment.
        /// </summary>
        private static (KeyTriggerModel<string> model, Func<int> changes) Trigger(KeyTarget target)
        {
            var model = new KeyTriggerModel<string>(Images.Instance);
            var count = 0;
            model.TriggerChanged += (s, e) => { Assert.Same(model, s); count++; };
            model.Trigger = new KeyTrigger { Target = target, Keys = new short[KeyTrigger.KeysCount], MaxValue = 10 };
            return (model, () => count);
        }

        [Fact]
        public void KeyTrigger_starts_on_the_joystick_target_it_selects()
        {
            var model = new KeyTriggerModel<string>(Images.Instance);

            // A new model selects the first target button, joystick, and its icon comes tinted
            // opaque black through the test image fetcher.
            Assert.Equal(new[] { true, false, false, false, false }, model.TargetsButtons.Select(x => x.IsSelected));
            Assert.Equal(KeyTarget.Joystick, model.Trigger.Target);
            Assert.Equal("IconJoystick:0,0,0,255", model.TargetIcon);
            Assert.Same(EnclosureFactory.GamepadButtons, model.TargetEnclosuresSource);
        }

        [Fact]
        public void KeyTrigger_targets_keys_limits_and_delay_follow_the_trigger()
        {
            var (model, changes) = Trigger(KeyTarget.Mouse);
            // The mouse target selects button 1 of five.
            Assert.Equal(new[] { false, true, false, false, false }, model.TargetsButtons.Select(x => x.IsSelected));
            Assert.Same(EnclosureFactory.MouseButtons, model.TargetEnclosuresSource);

            // Button 2 switches the target to keyboard along with its key source.
            model.TargetsButtons[2].Command.Execute(null);
            Assert.Equal(KeyTarget.Keyboard, model.Trigger.Target);
            Assert.Equal("IconKeyboard:0,0,0,255", model.TargetIcon);
            Assert.Same(EnclosureFactory.KeyboardButtons, model.TargetEnclosuresSource);
            // Seven keys are offered to six slots: the seventh finds none free and is dropped.
            var keys = EnclosureFactory.KeyboardButtons.Enclosures.Take(7).ToArray();
            foreach (var key in keys)
                model.AddKey(key);
            Assert.Equal(keys.Take(6).Select(x => x.Value), model.Trigger.Keys);

            model.RemoveKey(keys[1]);
            // Removing the second key shifts the later ones forward and leaves a zero in the last
            // slot; the buttons list the remaining names in that order.
            Assert.Equal(keys.Where((x, i) => i != 1 && i < 6).Select(x => x.Value).Append((short)0), model.Trigger.Keys);
            Assert.Equal(keys.Where((x, i) => i != 1 && i < 6).Select(x => x.Name), model.TargetEnclosureButtons.Select(x => x.Title));
            model.FireLimit = 2.6f;
            model.RepeatDelay = 0.5;
            // FireLimit 2.6 is stored as the whole limit 3.
            Assert.Equal((3, 0.5), (model.Trigger.Limit, model.Trigger.RepeatDelay));
            // Eleven events: the helper's trigger assignment, the target change, six added keys
            // (the seventh adds none), one removal, and one each for limit and delay.
            Assert.Equal(1 + 1 + 6 + 1 + 2, changes());

            // A new trigger object re-announces the values derived from it.
            var announced = new List<string>();
            model.PropertyChanged += (s, e) => announced.Add(e.PropertyName);
            model.Trigger = new KeyTrigger { Target = KeyTarget.Mouse, Keys = new short[KeyTrigger.KeysCount], RepeatDelay = 2 };
            Assert.Contains(nameof(model.RepeatDelay), announced);
        }

        [Fact]
        public void KeyTrigger_ignores_foreign_or_repeated_keys_and_keeps_min_below_max()
        {
            var (model, changes) = Trigger(KeyTarget.Joystick);
            // The joystick target offers both gamepad and joystick buttons.
            Assert.Equal(new[] { EnclosureFactory.GamepadButtons, EnclosureFactory.JoystickButtons }, model.TargetEnclosuresSources);
            var a = EnclosureFactory.GamepadButtons.Enclosures.First();
            // A repeated key and a key from no offered source are both ignored, and removing an
            // absent key changes nothing, so only a remains.
            model.AddKey(a);
            model.AddKey(a);
            model.AddKey(new Enclosure(999, "Foreign"));
            model.RemoveKey(new Enclosure(999, "Foreign"));
            Assert.Equal(new short[] { a.Value, 0, 0, 0, 0, 0 }, model.Trigger.Keys);
            // A button's command removes its own key.
            model.TargetEnclosureButtons.Single().Command.Execute(null);
            Assert.All(model.Trigger.Keys, x => Assert.Equal(0, x));
            // The headset button is disabled and maps to no target.
            Assert.False(model.TargetsButtons[4].IsEnabled);
            model.TargetsButtons[4].Command.Execute(null);
            Assert.Equal(KeyTarget.Joystick, model.Trigger.Target);
            var before = changes();

            // Raising MinValue above MaxValue (10) lifts MaxValue with it, and lowering MaxValue
            // below MinValue pulls MinValue down, so min never exceeds max.
            model.MinValue = 30;
            Assert.Equal((30f, 30f), (model.MinValue, model.MaxValue));
            model.MaxValue = 5;
            Assert.Equal((5f, 5f), (model.MinValue, model.MaxValue));
            model.MaxValue = 5;
            Assert.Equal(before + 4, changes());
        }

        [Fact]
        public async Task Toasts_show_the_newest_close_by_button_or_delay_and_fall_back_to_no_news()
        {
            // Created inside Ui.Run, where every later Show and button command also runs.
            var model = Ui.Run(() => new ToastModel());
            // With nothing shown it reads No news, hidden, in the neutral colour.
            Assert.Equal(("No news", false, RgbaExtensions.NeutralColor), (model.TitleText, model.IsVisible, model.TitleColor));

            var first = new Toast(ToastType.Error, "Lost", "Board lost", new[] { "OK" });
            Ui.Run(() => model.Show(first, TimeSpan.Zero));
            Ui.Run(() => model.Show(new Toast(ToastType.Info, "Found", "Board found", new[] { "OK", "Later" }), TimeSpan.Zero));
            // The newest toast shows; Info takes the brand colour.
            Assert.Equal(("Found", "Board found", RgbaExtensions.BrandColor), (model.TitleText, model.DetailsText, model.TitleColor));
            var buttonOfFound = model.Buttons[1];
            Assert.Equal("Later", buttonOfFound.Title);
            // A toast with no buttons and a 50 ms delay takes over and leaves Buttons null.
            Ui.Run(() => model.Show(new Toast(ToastType.Warning, "Soon", "Closes by itself"), TimeSpan.FromMilliseconds(50)));
            Assert.Equal(("Soon", true), Ui.Run(() => (model.TitleText, model.Buttons == null)));

            // A button still closes its own toast when a newer one shows.
            Ui.Run(() => buttonOfFound.Command.Execute(null));
            Assert.Equal("Soon", Ui.Run(() => model.TitleText));
            // Once Soon's delay ends, with Found already closed, the remaining toast Lost shows
            // again; the wait allows up to 5000 ms.
            await SuiteFixture.Until(() => Ui.Run(() => model.TitleText) == "Lost", 5000);
            // Error toasts take the destructive colour.
            Assert.Equal(RgbaExtensions.DestructiveColor, model.TitleColor);
            // Closing the last toast falls back to the no-news texts and hides the model.
            Ui.Run(() => model.Buttons[0].Command.Execute(null));
            Assert.Equal(("No news", "You will see them here", false), Ui.Run(() => (model.TitleText, model.DetailsText, model.IsVisible)));

            // Show is async void: the null check's exception reaches the host's UI thread.
            Ui.Errors.Clear();
            Ui.Run(() => model.Show(null, TimeSpan.Zero));
            // This empty run queues behind the failure Show posted, so Errors holds it once the
            // run returns.
            Ui.Run(() => { });
            Assert.IsType<ArgumentNullException>(Assert.Single(Ui.Errors));
        }
    }
}
