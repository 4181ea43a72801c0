/*
 * Edits several sliders together. Up and down choose a slider, left and right step the current
 * slider's SliderValues, and Confirm reports every slider's selection at once. The
 * OutputSliderDisplay flag decides whether an announcement includes the slider's name: it is set
 * whenever a different slider becomes current and cleared by the first Activate that follows. As a
 * result, moving between sliders speaks "name: value", while stepping a value speaks only the
 * value. Confirm builds its result from the full Sliders list, not from the enumerator's position.
 */
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Models;
using reddit_for_blind.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace reddit_for_blind.Windows
{
    public class PickOptionsWindow : Window, IActionNavigateUp, IActionInvokable, IActionNavigateDown, IActionNavigateLeft, IActionNavigateRight, IActionGoToTopBottomOfList, IActionConfirm, IActionChangeSort, IContextualActions
    {
        /// <summary>
        /// Starts true so that the first Activate announces the slider name along with its value.
        /// </summary>
        private bool OutputSliderDisplay = true;
        public CircularEnumerator<Slider> Options { get; private set; }
        /// <summary>
        /// Kept alongside Options so that Confirm can read every slider, whichever slider is
        /// current.
        /// </summary>
        private List<Slider> Sliders;
        public Action<Dictionary<string, Option>> OptionSelectedCallback { get; set; }
        public PickOptionsWindow(List<Slider> sliders, Action<Dictionary<string, Option>> optionSelectedCallback)
        {
            Options = sliders.GetCircularEnumerator();
            Sliders = sliders;
            OptionSelectedCallback = optionSelectedCallback;
            // Moves onto a slider so that the Current() calls in Activate have a target.
            Options.MoveNext();
        }

        public override void Activate()
        {
            // Example: with a slider named "Sort" whose value displays "Top", the first call
            // speaks "Sort: Top"; after NavigateRight, the next call speaks only the new value's
            // Display.
            if (OutputSliderDisplay)
            {
                OutputSliderDisplay = false;
                Output.ClearAndWrite(Options.Current().SliderDisplayName + ": " + Options.Current().SelectedOption.Display);
            } else
            {
                Output.ClearAndWrite(Options.Current().SelectedOption.Display);
            }
        }

        public bool NavigateUp()
        {
            if (!IsActive)
                return false;

            Options.MovePrevious();
            // The flag is set after the move and before Activate, so the newly current slider is
            // announced with its name.
            OutputSliderDisplay = true;
            Activate();

            return true;
        }

        public bool NavigateDown()
        {
            if (!IsActive)
                return false;

            Options.MoveNext();
            OutputSliderDisplay = true;
            Activate();

            return true;
        }

        public bool GoToTopOfList()
        {
            if (!IsActive)
                return false;

            // The flag is reset only when MoveToFirst reports a move; otherwise nothing is spoken
            // and the flag is left as it was.
            if (Options.MoveToFirst())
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

            if (Options.MoveToLast())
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

            // Keys are slider display names, so duplicate names make ToDictionary throw
            // ArgumentException; each value is the SelectedOption at the moment of confirming.
            OptionSelectedCallback(Sliders.ToDictionary(s => s.SliderDisplayName, s => s.SelectedOption));

            return true;
        }

        public bool NavigateLeft()
        {
            if (!IsActive)
                return false;

            // Changes only the current slider; the flag is not set here, so after the first
            // announcement Activate speaks just the value it reads from SelectedOption.
            Options.Current().SliderValues.MovePrevious();
            Activate();

            return true;
        }

        public bool NavigateRight()
        {
            if (!IsActive)
                return false;

            Options.Current().SliderValues.MoveNext();
            Activate();

            return true;
        }

        public IEnumerable<MenuItem> GetContextualActions()
        {
            // The ChangeSort entry has empty text and no Confirm delegate; unlike
            // PickOptionWindow, the Left and Right entries below are named and bound to handlers.
            if (IsActive)
                yield return new MenuItem("")
                {
                    Tag = Enums.ActionType.ChangeSort.ToString()
                };

            // These delegates call this window's handlers, so confirming them from the contextual
            // picker steps the current slider.
            if (IsActive)
                yield return new MenuItem("Navigate Left")
                {
                    Confirm = NavigateLeft,
                    Tag = Enums.ActionType.NavigateLeft.ToString()
                };

            if (IsActive)
                yield return new MenuItem("Navigate Right")
                {
                    Confirm = NavigateRight,
                    Tag = Enums.ActionType.NavigateRight.ToString()
                };

            // Confirming this entry runs the callback with the dictionary of every slider's
            // current selection.
            if (IsActive)
                yield return new MenuItem("Confirm")
                {
                    Confirm = Confirm,
                    Tag = Enums.ActionType.Confirm.ToString()
                };

            if (IsActive)
                yield return new MenuItem("Navigate Up")
                {
                    Confirm = NavigateUp,
                    Tag = Enums.ActionType.NavigateUp.ToString()
                };

            if (IsActive)
                yield return new MenuItem("Navigate Down")
                {
                    Confirm = NavigateDown,
                    Tag = Enums.ActionType.NavigateDown.ToString()
                };

            if (IsActive)
                yield return new MenuItem("Go to top")
                {
                    Confirm = GoToTopOfList,
                    Tag = Enums.ActionType.GoToTopOfList.ToString()
                };

            if (IsActive)
                yield return new MenuItem("Go to bottom")
                {
                    Confirm = GoToBottomOfList,
                    Tag = Enums.ActionType.GoToBottomOfList.ToString()
                };
        }

        /// <summary>
        /// Returns true when active and changes neither the sliders nor the flag.
        /// </summary>
        public bool ChangeSort()
        {
            if (!IsActive)
                return false;

            return true;
        }
    }
}
