/*
 * Lets the user pick one Option<T> from a list and passes the chosen option to a caller-supplied
 * callback. The constructor tries to select the given option and otherwise steps to an item, so
 * Current() is valid from the start. Up, down, top and bottom move the options enumerator and
 * announce the option's Display text. GetContextualActions lazily yields MenuItems that bind to
 * this window's own handlers. The Left, Right and ChangeSort handlers only perform the IsActive
 * check.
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
    public class PickOptionWindow<T> : Window, IActionNavigateUp, IActionInvokable, IActionNavigateDown, IActionGoToTopBottomOfList, IActionConfirm, IActionNavigateLeft, IActionNavigateRight, IActionChangeSort, IContextualActions
    {

        public CircularEnumerator<Option<T>> options { get; private set; }
        /// <summary>
        /// Read only by Confirm; because it is publicly settable, a replacement takes effect on the
        /// next confirm.
        /// </summary>
        public Action<Option<T>> OptionSelectedCallback { get; set; }

        public PickOptionWindow(List<Option<T>> options, Option<T> selectedOption, Action<Option<T>> optionSelectedCallback)
        {
            this.options = options.GetCircularEnumerator();
            OptionSelectedCallback = optionSelectedCallback;

            // When Select returns false, for example because selectedOption is not in the list,
            // MoveNext positions the enumerator instead, so Activate still has a Current() to
            // read.
            if (!this.options.Select(selectedOption))
                this.options.MoveNext();
        }

        public override void Activate()
        {
            Output.ClearAndWrite(options.Current().Display);
        }

        public bool NavigateUp()
        {
            if (!IsActive)
                return false;

            options.MovePrevious();
            Activate();

            return true;
        }

        public bool NavigateDown()
        {
            if (!IsActive)
                return false;

            options.MoveNext();
            Activate();

            return true;
        }

        public bool GoToTopOfList()
        {
            if (!IsActive)
                return false;

            if (options.MoveToFirst())
                Activate();

            return true;
        }

        public bool GoToBottomOfList()
        {
            if (!IsActive)
                return false;

            if (options.MoveToLast())
                Activate();

            return true;
        }

        public bool Confirm()
        {
            if (!IsActive)
                return false;

            // Passes the option that is current at confirm time; a null callback would throw
            // NullReferenceException here.
            OptionSelectedCallback(options.Current());

            return true;
        }

        public bool NavigateLeft()
        {
            if (!IsActive)
                return false;

            return true;
        }

        public bool NavigateRight()
        {
            if (!IsActive)
                return false;

            return true;
        }

        /// <summary>
        /// An iterator, so each IsActive check runs only when the consumer advances to it, not when
        /// the method is called.
        /// </summary>
        public IEnumerable<MenuItem> GetContextualActions()
        {
            // The first three items have empty text and no Confirm delegate; they carry only a
            // Tag.
            if (IsActive)
                yield return new MenuItem("")
                {
                    Tag = Enums.ActionType.ChangeSort.ToString()
                };

            if (IsActive)
                yield return new MenuItem("")
                {
                    Tag = Enums.ActionType.NavigateLeft.ToString()
                };
            if (IsActive)
                yield return new MenuItem("")
                {
                    Tag = Enums.ActionType.NavigateRight.ToString()
                };

            // Bound to this instance's Confirm method, so when PickContextualActionWindow confirms
            // this item, it calls back into this window.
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

            // The top and bottom entries call the handlers that announce only when the enumerator
            // reports a move.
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
        /// Returns true when active without changing the options or the selection.
        /// </summary>
        public bool ChangeSort()
        {
            if (!IsActive)
                return false;

            return true;
        }
    }
}
