/*
 * Turns a user's input into a call on whichever object is currently handling it. WaitForUserInput
 * asks the Input source for a list of candidate ActionType values and keeps it once the list is
 * non-empty. InvokeAction then walks that list in order and, for each candidate, tests whether the
 * target implements the matching action interface. The first candidate the target supports is
 * executed, and its bool result is returned, so the target's interfaces decide which of several
 * possible meanings of one input applies. Input must be assigned and WaitForUserInput must have
 * run before InvokeAction, because the candidate list starts out null.
 */
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using System;
using System.Collections.Generic;

namespace reddit_for_blind.Managers
{
  /// <summary>
  /// Holds one pending batch of candidate actions between the wait step and the invoke step; each
  /// new wait replaces the previous batch rather than appending to it.
  /// </summary>
  public class ActionManager : IActionManager
  {
    /// <summary>
    /// Candidate actions from the most recent input, in the priority order the input source
    /// returned. Null until WaitForUserInput first completes, and that method never sets it to null
    /// or to an empty list afterwards.
    /// </summary>
    private List<ActionType> potentialActions;

    /// <summary>
    /// Source of user actions; must be set before WaitForUserInput is called, since that method
    /// dereferences it without a check.
    /// </summary>
    public IInput Input { get; set; }

    /// <summary>
    /// Returns the result of the first candidate the target supports, or false when the list is
    /// empty or the target supports none of them. A supported handler that returns false still ends
    /// the search, so lower-priority candidates are not tried. Example: with candidates [GoToTab1,
    /// NavigateUp] and a target implementing IActionNavigateUp but not IActionTabManagement,
    /// GoToTab1 fails its type test, and NavigateUp's result is returned.
    /// </summary>
    public bool InvokeAction(IActionInvokable actionTarget)
    {
      // Candidates are tried front to back. Duplicates are harmless, because a repeated
      // unsupported action just fails its type test again.
      foreach (ActionType ac in potentialActions)
      {
        // Each case pairs an action with an interface type test. The break after a failed test
        // leaves only the switch, not the loop, so the next candidate is examined.
        switch (ac)
        {
          case ActionType.NavigateUp:
            if (actionTarget is IActionNavigateUp navigateUp)
            {
              // Returning from inside the loop is what gives the first supported candidate
              // priority over the rest.
              return navigateUp.NavigateUp();
            }
            break;
          case ActionType.NavigateDown:
            if (actionTarget is IActionNavigateDown navigateDown)
            {
              return navigateDown.NavigateDown();
            }
            break;
          case ActionType.NavigateLeft:
            if (actionTarget is IActionNavigateLeft navigateLeft)
            {
              return navigateLeft.NavigateLeft();
            }
            break;
          case ActionType.NavigateRight:
            if (actionTarget is IActionNavigateRight navigateRight)
            {
              return navigateRight.NavigateRight();
            }
            break;
          case ActionType.SwitchSubreddit:
            if (actionTarget is IActionSwitchSubreddit switchSubreddit)
            {
              return switchSubreddit.SwitchSubreddit();
            }
            break;
          case ActionType.Cancel:
            if (actionTarget is IActionCancel cancel)
            {
              return cancel.Cancel();
            }
            break;
          case ActionType.Confirm:
            if (actionTarget is IActionConfirm confirm)
            {
              return confirm.Confirm();
            }
            break;
          case ActionType.ExitApplication:
            if (actionTarget is IActionExitApplication exitApplication)
            {
              return exitApplication.ExitApplication();
            }
            break;
          case ActionType.Repeat:
            if (actionTarget is IActionRepeat repeat)
            {
              return repeat.Repeat();
            }
            break;
          case ActionType.Version:
            if (actionTarget is IActionVersion version)
            {
              return version.Version();
            }
            break;
          case ActionType.Search:
            if (actionTarget is IActionSearch search)
            {
              return search.Search();
            }
            break;
          case ActionType.NewPostOnline:
            if (actionTarget is IActionNewPost newPost)
            {
              return newPost.NewPostOnline();
            }
            break;
          case ActionType.OpenOnline:
            if (actionTarget is IActionOpenOnline openOnline)
            {
              return openOnline.OpenOnline();
            }
            break;
          // QuickReply is matched through IActionReply, so a target must implement that interface
          // to receive it.
          case ActionType.QuickReply:
            if (actionTarget is IActionReply reply1)
            {
              return reply1.QuickReply();
            }
            break;
          // Top and bottom of list share one interface, so a target that supports either direction
          // supports both.
          case ActionType.GoToTopOfList:
            if (actionTarget is IActionGoToTopBottomOfList topOfList)
            {
              return topOfList.GoToTopOfList();
            }
            break;
          case ActionType.GoToBottomOfList:
            if (actionTarget is IActionGoToTopBottomOfList bottomOfList)
            {
              return bottomOfList.GoToBottomOfList();
            }
            break;
          case ActionType.OpenDocumentation:
            if (actionTarget is IActionOpenDocumentation openDocumentation)
            {
              return openDocumentation.OpenDocumentation();
            }
            break;
          // Forward and backward link cycling both dispatch through IActionCycleLinks, and the
          // action value chooses which method is called.
          case ActionType.CycleLinks:
            if (actionTarget is IActionCycleLinks nextLink)
            {
              return nextLink.CycleToNextLink();
            }
            break;
          case ActionType.CycleLinksBackwards:
            if (actionTarget is IActionCycleLinks previousLink)
            {
              return previousLink.CycleToPreviousLink();
            }
            break;
          case ActionType.ReviewText:
            if (actionTarget is IActionReviewText reviewText)
            {
              return reviewText.ReviewText();
            }
            break;
          // All three vote actions need only IActionVote; the action value selects up, down or
          // reset.
          case ActionType.UpVote:
            if (actionTarget is IActionVote upVote)
            {
              return upVote.UpVote();
            }
            break;
          case ActionType.DownVote:
            if (actionTarget is IActionVote downVote)
            {
              return downVote.DownVote();
            }
            break;
          case ActionType.ResetVote:
            if (actionTarget is IActionVote resetVote)
            {
              return resetVote.ResetVote();
            }
            break;
          // Template1 to Template5 collapse onto one Template(int) call, with the slot number
          // taken from the enum name; for example, Template3 calls Template(3). The target
          // interprets the number.
          case ActionType.Template1:
            if (actionTarget is IActionTemplate template1)
            {
              return template1.Template(1);
            }
            break;
          case ActionType.Template2:
            if (actionTarget is IActionTemplate template2)
            {
              return template2.Template(2);
            }
            break;
          case ActionType.Template3:
            if (actionTarget is IActionTemplate template3)
            {
              return template3.Template(3);
            }
            break;
          case ActionType.Template4:
            if (actionTarget is IActionTemplate template4)
            {
              return template4.Template(4);
            }
            break;
          case ActionType.Template5:
            if (actionTarget is IActionTemplate template5)
            {
              return template5.Template(5);
            }
            break;
          // Uses the same 1-to-5 numbering as the template cases above, passed to
          // MakeTemplateDefault instead.
          case ActionType.MakeTemplate1Default:
            if (actionTarget is IActionTemplate defaultTemplate1)
            {
              return defaultTemplate1.MakeTemplateDefault(1);
            }
            break;
          case ActionType.MakeTemplate2Default:
            if (actionTarget is IActionTemplate defaultTemplate2)
            {
              return defaultTemplate2.MakeTemplateDefault(2);
            }
            break;
          case ActionType.MakeTemplate3Default:
            if (actionTarget is IActionTemplate defaultTemplate3)
            {
              return defaultTemplate3.MakeTemplateDefault(3);
            }
            break;
          case ActionType.MakeTemplate4Default:
            if (actionTarget is IActionTemplate defaultTemplate4)
            {
              return defaultTemplate4.MakeTemplateDefault(4);
            }
            break;
          case ActionType.MakeTemplate5Default:
            if (actionTarget is IActionTemplate defaultTemplate5)
            {
              return defaultTemplate5.MakeTemplateDefault(5);
            }
            break;
          // NewTab and CloseTab each have their own interface, separate from the
          // IActionTabManagement used by the tab cases below. A target can therefore open or close
          // tabs without supporting switching between them.
          case ActionType.NewTab:
            if (actionTarget is IActionNewTab newTab)
            {
              return newTab.NewTab();
            }
            break;
          case ActionType.CloseTab:
            if (actionTarget is IActionCloseTab closeTab)
            {
              return closeTab.CloseTab();
            }
            break;
          // The WithCycle and WithoutCycle variants are separate calls on IActionTabManagement.
          // This code only picks the method; any wrap-around behaviour belongs to the target.
          case ActionType.NextTabWithCycle:
            if (actionTarget is IActionTabManagement nextTabWithCycle)
            {
              return nextTabWithCycle.NextTabWithCycle();
            }
            break;
          case ActionType.PreviousTabWithCycle:
            if (actionTarget is IActionTabManagement previousTabWithCycle)
            {
              return previousTabWithCycle.PreviousTabWithCycle();
            }
            break;
          case ActionType.NextTabWithoutCycle:
            if (actionTarget is IActionTabManagement nextTabWithoutCycle)
            {
              return nextTabWithoutCycle.NextTabWithoutCycle();
            }
            break;
          case ActionType.PreviousTabWithoutCycle:
            if (actionTarget is IActionTabManagement previousTabWithoutCycle)
            {
              return previousTabWithoutCycle.PreviousTabWithoutCycle();
            }
            break;
          // GoToTab1 through GoToTab10 pass 1 to 10 as the tab number; for example, GoToTab10
          // calls GoToTab(10). No bounds check happens here, so the target handles numbers beyond
          // its open tabs.
          case ActionType.GoToTab1:
            if (actionTarget is IActionTabManagement goToTab1)
            {
              return goToTab1.GoToTab(1);
            }
            break;
          case ActionType.GoToTab2:
            if (actionTarget is IActionTabManagement goToTab2)
            {
              return goToTab2.GoToTab(2);
            }
            break;
          case ActionType.GoToTab3:
            if (actionTarget is IActionTabManagement goToTab3)
            {
              return goToTab3.GoToTab(3);
            }
            break;
          case ActionType.GoToTab4:
            if (actionTarget is IActionTabManagement goToTab4)
            {
              return goToTab4.GoToTab(4);
            }
            break;
          case ActionType.GoToTab5:
            if (actionTarget is IActionTabManagement goToTab5)
            {
              return goToTab5.GoToTab(5);
            }
            break;
          case ActionType.GoToTab6:
            if (actionTarget is IActionTabManagement goToTab6)
            {
              return goToTab6.GoToTab(6);
            }
            break;
          case ActionType.GoToTab7:
            if (actionTarget is IActionTabManagement goToTab7)
            {
              return goToTab7.GoToTab(7);
            }
            break;
          case ActionType.GoToTab8:
            if (actionTarget is IActionTabManagement goToTab8)
            {
              return goToTab8.GoToTab(8);
            }
            break;
          case ActionType.GoToTab9:
            if (actionTarget is IActionTabManagement goToTab9)
            {
              return goToTab9.GoToTab(9);
            }
            break;
          case ActionType.GoToTab10:
            if (actionTarget is IActionTabManagement goToTab10)
            {
              return goToTab10.GoToTab(10);
            }
            break;
          // Subscribe and Unsubscribe share IActionSubscribe, so supporting one means supporting
          // both.
          case ActionType.Subscribe:
            if (actionTarget is IActionSubscribe subscribe)
            {
              return subscribe.Subscribe();
            }
            break;
          case ActionType.Unsubscribe:
            if (actionTarget is IActionSubscribe unsubscribe)
            {
              return unsubscribe.UnSubscribe();
            }
            break;
          case ActionType.ChangeSort:
            if (actionTarget is IActionChangeSort changeSort)
            {
              return changeSort.ChangeSort();
            }
            break;
          case ActionType.ChangeMailbox:
            if (actionTarget is IActionChangeMailbox changeMailbox)
            {
              return changeMailbox.ChangeMailbox();
            }
            break;
          case ActionType.ComposeNewPrivateMessage:
            if (actionTarget is IActionComposeNewPrivateMessage composeNewPrivateMessage)
            {
              return composeNewPrivateMessage.ComposeNewPrivateMessage();
            }
            break;
          case ActionType.SendPrivateMessageToThisUser:
            if (actionTarget is IActionSendPrivateMessageToThisUser sendPrivateMessageToThisUser)
            {
              return sendPrivateMessageToThisUser.SendPrivateMessageToThisUser();
            }
            break;
          case ActionType.SaveOrUnsavePost:
            if (actionTarget is IActionSaveOrUnsavePost saveOrUnsavePost)
            {
              return saveOrUnsavePost.SaveOrUnsavePost();
            }
            break;
          case ActionType.GoToUserProfile:
            if (actionTarget is IActionGoToUserProfile goToUserProfile)
            {
              return goToUserProfile.GoToUserProfile();
            }
            break;
          case ActionType.SwitchToUserProfile:
            if (actionTarget is IActionSwitchToUserProfile switchToUserProfile)
            {
              return switchToUserProfile.SwitchToUserProfile();
            }
            break;
          // GoToItem and GoToItemRoot both require IActionGoToItem.
          case ActionType.GoToItem:
            if (actionTarget is IActionGoToItem gitem)
            {
              return gitem.GoToItem();
            }
            break;
          case ActionType.GoToItemRoot:
            if (actionTarget is IActionGoToItem ritem)
            {
              return ritem.GoToItemRoot();
            }
            break;
          case ActionType.BackToPost:
            if (actionTarget is IActionBackToPost post)
            {
              return post.BackToPost();
            }
            break;
          case ActionType.Edit:
            if (actionTarget is IActionEdit edit)
            {
              return edit.Edit();
            }
            break;
          case ActionType.Delete:
            if (actionTarget is IActionDelete delete)
            {
              return delete.Delete();
            }
            break;
          // Credited and uncredited cross-posting share IActionCrossPost.
          case ActionType.CrossPost:
            if (actionTarget is IActionCrossPost crossPost)
            {
              return crossPost.CrossPost();
            }
            break;
          case ActionType.CrossPostUncredited:
            if (actionTarget is IActionCrossPost crossPostUncredited)
            {
              return crossPostUncredited.CrossPostUncredited();
            }
            break;
          // AvailableActions is dispatched like any other action; what it reports is left to the
          // target's own implementation.
          case ActionType.AvailableActions:
            if (actionTarget is IActionAvailableActions available)
            {
              return available.AvailableActions();
            }
            break;
          case ActionType.GoToMonitorFeed:
            if (actionTarget is IActionGoToMonitorFeed monitorFeed)
            {
              return monitorFeed.GoToMonitorFeed();
            }
            break;
          case ActionType.ViewWhatIsMonitored:
            if (actionTarget is IActionViewWhatIsMonitored viewWhatIsMonitored)
            {
              return viewWhatIsMonitored.ViewWhatIsMonitored();
            }
            break;
          // ToggleMonitoring uses IActionToggleMonitoring, while the two cases after it use
          // IActionCycleMonitoringMode. A target must implement the latter to receive either the
          // notification sound toggle or the enable/disable action.
          case ActionType.ToggleMonitoring:
            if (actionTarget is IActionToggleMonitoring toggleMonitoring)
            {
              return toggleMonitoring.ToggleMonitor();
            }
            break;
          case ActionType.ToggleMonitorNotificationSound:
            if (actionTarget is IActionCycleMonitoringMode toggleNotificationSound)
            {
              return toggleNotificationSound.ToggleMonitorNotificationSound();
            }
            break;
          case ActionType.EnableOrDisableMonitors:
            if (actionTarget is IActionCycleMonitoringMode enableOrDisable)
            {
              return enableOrDisable.EnableOrDisableMonitors();
            }
            break;
          // An ActionType without a case stops dispatch with NotSupportedException, but only if
          // the loop reaches it. An earlier candidate that the target supports returns first and
          // hides the unmatched value.
          default:
            throw new NotSupportedException($"Missing support for {ac}");
        }
      }
      // Reached when the list is empty or every candidate failed its type test. Callers cannot
      // tell this apart from a handler that ran and returned false.
      return false;
    }

    /// <summary>
    /// Does not return until the input source yields at least one candidate, then replaces
    /// potentialActions with that list. A null or empty result is treated as no input, and the
    /// request is repeated.
    /// </summary>
    public void WaitForUserInput()
    {
      List<ActionType> input = Input.WaitForUserAction();
      if (input == null || input.Count == 0)
      {
        // Retries by calling itself, so the method returns only after some call to
        // WaitForUserAction yields a non-empty list. potentialActions keeps its previous value
        // while this goes on.
        WaitForUserInput();
      }
      else
      {
        // The returned list reference itself is kept, so InvokeAction sees the candidates in
        // exactly the order WaitForUserAction produced.
        potentialActions = input;
      }
    }
  }
}
