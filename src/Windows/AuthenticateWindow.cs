/*
 * Prompts an unauthenticated user to grant access through the browser, and on confirmation obtains
 * a refresh token and passes it to the callback supplied at construction.
 */
using System;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Models;

namespace reddit_for_blind.Windows
{
    public class AuthenticateWindow : Window, IActionConfirm
    {
        /// <summary>
        /// Receives the token only when one was obtained; this class does not keep it.
        /// </summary>
        Action<string> RefreshTokenCallback;
        public Interfaces.Managers.IPersistenceManager PersistenceManager { get; set; }
        /// <summary>
        /// Created with each window instance; Confirm is its only user here.
        /// </summary>
        RefreshTokenHelper rtHelper = new RefreshTokenHelper();

        public AuthenticateWindow(Action<string> refreshTokenCallback)
        {
            RefreshTokenCallback = refreshTokenCallback;
        }

        /// <summary>
        /// Called when the window is shown and again after an attempt yields no token, so the
        /// instructions are repeated.
        /// </summary>
        public override void Activate()
        {
            Output.ClearAndWrite(
                 "Welcome to Reddit for blind! Looks like you are not authenticated. " +
                 "The app requires authentication to work properly. " +
                 "First, you need to log-in to your Reddit account on your default browser. " +
                 "Then, press enter, it will open a web page asking for permissions. " +
                 @"If you accept, click on ""Allow"" on the page. The authentication will then happen automatically. " +
                 "If you don't want to authenticate, just close the app");
        }

        /// <summary>
        /// Runs the browser authorization for this fixed scope list and hands the resulting token
        /// to the callback, or reads the welcome again when none was granted; always reports the
        /// confirmation as handled.
        /// </summary>
        public bool Confirm()
        {
            var token = rtHelper.GenerateToken("creddits modcontributors modmail modconfig subscribe structuredstyles vote wikiedit mysubreddits submit modlog modposts modflair save modothers read privatemessages report identity livemanage account modtraffic wikiread edit modwiki modself history flair");
            // A null token leaves this window active and reads the welcome text again instead of
            // calling the callback.
            if (token == null)
            {
                Activate();
                return true;
            }
            RefreshTokenCallback(token);
            return true;
        }
    }
}
