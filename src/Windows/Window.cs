/*
 * Abstract base for every screen: it holds the Reddit client and the shared services as settable
 * properties, and subclasses supply Activate to announce their current state. A child window is
 * wired by calling SetParentAndInterfaces with its parent. That call copies each service
 * reference, sets Parent and returns the same instance, so the result can be cast and used
 * directly.
 */
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Interfaces.Managers;
using reddit_for_blind.Utils;

namespace reddit_for_blind.Windows
{
    //window = one Activate method that is called when it is selected after the user triggers a Wraparound method (Next or Previous)
   
    public abstract class Window: IActionInvokable
    {
        public Reddit.RedditClient Reddit { get; set; }
        public IWindowManager WindowManager { get; set; }
        public Window Parent { get; set; }
        public Window Child { get; set; }

        public IInput Input { get; set; }
        public IOutput Output { get; set; }
        public ITemplateManager TemplateManager { get; set; }
        public ISettingsManager SettingsManager { get; set; }
        public ISoundPlayer SoundPlayer { get; set; }
        public ITelemetry Telemetry { get; set; }
        public IKeyMapManager KeyMapManager { get; set; }
        public Managers.MonitorManager MonitorManager { get; set; }

        /// <summary>
        /// The parent's WindowManager is read without a check. Child on the parent is left
        /// unchanged; only the new window's Parent is set.
        /// </summary>
        public Window SetParentAndInterfaces(Window parent)
        {
            //WindowManager must not be null
            WindowManager = parent.WindowManager;

            Reddit = parent.Reddit;
            Parent = parent;

            Input = parent.Input;
            Output = parent.Output;
            TemplateManager = parent.TemplateManager;
            SettingsManager = parent.SettingsManager;
            SoundPlayer = parent.SoundPlayer;
            Telemetry = parent.Telemetry;
            KeyMapManager = parent.KeyMapManager;
            MonitorManager = parent.MonitorManager;

            return this;
        }

        public abstract void Activate();

        /// <summary>
        /// Activity is decided by the WindowManager, so it has to be assigned first.
        /// </summary>
        public virtual bool IsActive{
            get{
                return WindowManager.IsWindowActive(this);
            }
        }
    }
}
