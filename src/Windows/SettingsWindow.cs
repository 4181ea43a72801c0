/*
 * Shows a settings menu that the user walks with the arrow keys, and writes each change straight
 * to the stored user settings. The menu is circular: a Keyboard Shortcuts entry comes first, then
 * one Slider per UserSettings property, built by reflection from each property's display-name and
 * range attributes. Up, down, top and bottom move through the menu and announce the item. Left and
 * right move a slider's value, after which updateSettings finds the property by display name, sets
 * it, saves and notifies the monitors. OutputSliderDisplay decides whether the slider's name is
 * spoken along with its value.
 */
using Reddit;
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Interfaces.Managers;
using reddit_for_blind.Models;
using reddit_for_blind.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace reddit_for_blind.Windows
{
    public class SettingsWindow : Window, IActionNavigateUp, IActionNavigateDown, IActionNavigateLeft, IActionNavigateRight, IActionGoToTopBottomOfList, IActionConfirm, IContextualActions
    {
        public CircularEnumerator<MenuItem> Menu { get; private set; }

        /// <summary>
        /// True right after the menu position changes, so the next Activate speaks the slider's
        /// name with its value; Activate clears it, so left and right then speak only the value.
        /// </summary>
        private bool OutputSliderDisplay = true;

        public SettingsWindow(ISettingsManager settings)
        {
            SettingsManager = settings;
            Menu = BuildMenu();
            // Moves the enumerator onto an item before anything reads Current().
            Menu.MoveNext();
        }

        private CircularEnumerator<MenuItem> BuildMenu()
        {
            var options = new List<MenuItem>()
            {
                new MenuItem("Keyboard Shortcuts")
                {
                    // Both Expand and Confirm point to the same method, so the shortcuts window
                    // opens from either right arrow or confirm.
                    Expand = ShowKeyboardShortcutsWindow,
                    Confirm = ShowKeyboardShortcutsWindow
                }
            };
            options.AddRange(BuildUserSettingsMenu());
            return options.GetCircularEnumerator();
        }

        /// <summary>
        /// Turns each public UserSettings property into a slider; every property needs exactly one
        /// attribute whose type name contains DisplayName, or Single throws.
        /// </summary>
        private List<MenuItem> BuildUserSettingsMenu()
        {
            var options = new List<MenuItem>();
            foreach (var setting in typeof(UserSettings).GetProperties())
            {
                var propertyType = setting.PropertyType;
                // Only int properties read this. Each one needs an attribute whose type name
                // contains Between, with start and end as its first two constructor arguments.
                var range = setting.CustomAttributes.FirstOrDefault(a => a.AttributeType.ToString().Contains("Between"));
                var displayName = (string)setting.CustomAttributes.Single(a => a.AttributeType.ToString().Contains("DisplayName")).ConstructorArguments.Single().Value;
                if (propertyType.Name.Contains(nameof(Int32)))
                {
                    int start = (int)range.ConstructorArguments[0].Value;
                    int end = (int)range.ConstructorArguments[1].Value;
                    // The range is inclusive: start 1 and end 5 give Enumerable.Range(1, 5), the
                    // options 1 through 5.
                    var rangeAsOptions = Enumerable.Range(start, (end - start) + 1)
                        .Select(i => new Option(i.ToString(), i))
                        .ToList();
                    int currentUserSetting = (int)setting.GetValue(SettingsManager.UserSettings);
                    var selectedOption = new Option(GetDisplayString(currentUserSetting), currentUserSetting);
                    options.Add(new Slider(displayName, rangeAsOptions, selectedOption));
                }
                else
                {
                    // Any property that is not an int is treated as an enum, and GetEnumValues
                    // throws for other types.
                    var possibleValues = new List<Option>();
                    foreach (var enumValue in propertyType.GetEnumValues())
                        possibleValues.Add(new Option(GetDisplayString(enumValue), enumValue));
                    // With dynamic, the GetDisplayString overload is chosen at run time from the
                    // value's type, so an enum value goes to the object overload.
                    dynamic currentUserSetting = setting.GetValue(SettingsManager.UserSettings);
                    var selectedOption = new Option(GetDisplayString(currentUserSetting), currentUserSetting);
                    options.Add(new Slider(displayName, possibleValues, selectedOption));
                }
            }
            return options;
        }

        /// <summary>
        /// Returns an enum member's DisplayNameAttribute text, or its ToString when the member has
        /// none. The value must be a named member, because the field is looked up by its ToString.
        /// </summary>
        private static string GetDisplayString(object obj)
        {
            var customAttributeData = obj.GetType().GetField(obj.ToString()).CustomAttributes.FirstOrDefault(c => c.AttributeType == typeof(DisplayNameAttribute));
            if (customAttributeData == null)
                return obj.ToString();
            return customAttributeData.ConstructorArguments.Single().Value.ToString();
        }

        /// <summary>
        /// Int settings bind to this overload at compile time, so the number is shown as it is and
        /// no field lookup is attempted.
        /// </summary>
        private static string GetDisplayString(int settingValue)
        {
            return settingValue.ToString();
        }

        private bool ShowKeyboardShortcutsWindow()
        {
            var w = new KeyboardShortcutsWindow(KeyMapManager)
                .SetParentAndInterfaces(this);
            WindowManager.SetActiveWindowInCurrentTab(w);
            return true;
        }

        /// <summary>
        /// Speaks the current item: for a slider, its name and value once after a move and then the
        /// value alone; for any other item, its text.
        /// </summary>
        public override void Activate()
        {
            if (Menu.Current() is Slider)
            {
                if (OutputSliderDisplay)
                {
                    OutputSliderDisplay = false;
                    Output.ClearAndWrite(((Slider)Menu.Current()).SliderDisplayName + ": " + ((Slider)Menu.Current()).SelectedOption.Display);
                    return;
                }
                Output.ClearAndWrite(((Slider)Menu.Current()).SelectedOption.Display);
                return;
            }
            Output.ClearAndWrite(Menu.Current().Text);
        }

        /// <summary>
        /// An inactive window returns false so the key is not treated as handled. A move re-arms
        /// OutputSliderDisplay before the new item is announced.
        /// </summary>
        public bool NavigateUp()
        {
            if (!IsActive)
                return false;

            Menu.MovePrevious();
            OutputSliderDisplay = true;
            Activate();
            return true;
        }

        public bool NavigateDown()
        {
            if (!IsActive)
                return false;

            Menu.MoveNext();
            OutputSliderDisplay = true;
            Activate();
            return true;
        }

        public bool GoToTopOfList()
        {
            if (!IsActive)
                return false;

            // Announces only when MoveToFirst returns true; otherwise nothing is spoken.
            if (Menu.MoveToFirst())
            {
                OutputSliderDisplay = true;
                Activate();
            }
            return true;
        }

        public bool GoToBottomOfList()
        {
            if (!IsActive)
                return false;

            if (Menu.MoveToLast())
            {
                OutputSliderDisplay = true;
                Activate();
            }
            return true;
        }

        public bool Confirm()
        {
            if (!IsActive)
                return false;

            // Items with no Confirm delegate are skipped, and the delegate's return value is not
            // used.
            if (Menu.Current().Confirm != null)
                Menu.Current().Confirm();
            return true;
        }

        public bool NavigateLeft()
        {
            // Unlike NavigateUp, this reports left as handled even when the window is inactive;
            // NavigateRight does the same.
            if (!IsActive)
                return true;

            // Slider
            if (Menu.Current() is Slider s)
            {
                // Moves the slider back one value, stores it, and speaks only the new value,
                // because OutputSliderDisplay is not re-armed here.
                s.SliderValues.MovePrevious();
                updateSettings(s);
                Activate();
                return true;
            }

            return true;
        }

        public bool NavigateRight()
        {
            if (!IsActive)
                return true;

            // Slider
            if (Menu.Current() is Slider s)
            {
                // Same as NavigateLeft but forward; an item that is not a slider runs Expand below
                // when one was set.
                s.SliderValues.MoveNext();
                updateSettings(s);
                Activate();
                return true;
            }

            // Expandables
            if (Menu.Current().ExpandWasSet)
                Menu.Current().Expand();

            return true;
        }

        /// <summary>
        /// Finds the property whose DisplayName argument matches the slider's name, so display
        /// names must be unique across UserSettings. It then sets the chosen value and saves, and
        /// only after that notifies the monitors.
        /// </summary>
        private void updateSettings(Slider slider)
        {
            var settingToUpdate = typeof(UserSettings).GetProperties().Single(p => p.CustomAttributes.Single(a => a.AttributeType.Name.Contains("DisplayName")).ConstructorArguments.Single().Value.ToString() == slider.SliderDisplayName);
            settingToUpdate.SetValue(SettingsManager.UserSettings, slider.SelectedOption.Value);
            SettingsManager.Save();
            // Store ignores the program's own writes, so the monitors are told of the change here.
            MonitorManager.FileUpdated(PersistedID.UserSettings, SettingsManager.UserSettings);
        }

        /// <summary>
        /// Confirm appears only while the window is active on an item that has one. The left and
        /// right slots always appear, as blank items with no Confirm when the action is
        /// unavailable, so their tags stay in the list.
        /// </summary>
        public IEnumerable<MenuItem> GetContextualActions()
        {
            if (IsActive && Menu.Current().ConfirmWasSet)
                yield return new MenuItem("Confirm")
                {
                    Confirm = Confirm,
                    Tag = ActionType.Confirm.ToString()
                };
            if (IsActive && Menu.Current() is Slider)
                yield return new MenuItem("Navigate Left")
                {
                    Confirm = NavigateLeft,
                    Tag = ActionType.NavigateLeft.ToString()
                };
            else
                yield return new MenuItem("")
                {
                    Tag = ActionType.NavigateLeft.ToString()
                };
            if (IsActive && (Menu.Current() is Slider || Menu.Current().ExpandWasSet))
                yield return new MenuItem("Navigate Right")
                {
                    Confirm = NavigateRight,
                    Tag = ActionType.NavigateRight.ToString()
                };
            else
                yield return new MenuItem("")
                {
                    Tag = ActionType.NavigateRight.ToString()
                };
            // Up, down, top and bottom are offered whatever the current item is.
            yield return new MenuItem("Navigate Up")
            {
                Confirm = NavigateUp,
                Tag = ActionType.NavigateUp.ToString()
            };
            yield return new MenuItem("Navigate Down")
            {
                Confirm = NavigateDown,
                Tag = ActionType.NavigateDown.ToString()
            };
            yield return new MenuItem("Go to top")
            {
                Confirm = GoToTopOfList,
                Tag = ActionType.GoToTopOfList.ToString()
            };
            yield return new MenuItem("Go to bottom")
            {
                Confirm = GoToBottomOfList,
                Tag = ActionType.GoToBottomOfList.ToString()
            };
        }
    }
}
