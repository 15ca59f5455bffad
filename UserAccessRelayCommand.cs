using Pelbemex.GarleDor.Hardware;
using System;
using System.Windows;
using System.Windows.Input;

namespace Pelbemex.GarleDor
{
    public class UserAccessRelayCommand : ICommand
    {
        #region Fields

        /// <summary>
        /// Toggled through IsEnabled; setting it raises CanExecuteChanged so bound controls
        /// re-query CanExecute.
        /// </summary>
        bool isEnabled = true;
        bool whilstLogging = true;

        Action action;

        #endregion // Fields

        #region isEnabled

        public UserManager.AccessLevels Level = UserManager.AccessLevels.None;

        public bool IsEnabled
        {
            get { return isEnabled;}
            set
            {
                isEnabled = value;
                if (CanExecuteChanged != null)
                {
                    CanExecuteChanged(this, null);
                }
                
            }
        }

        #endregion isEnabled

        #region Constructors
        /// <summary>
        /// Creates a new command (Use "CanExecute" to control availabe of the command by external factors)
        /// </summary>
        /// <param name="action">Action that will be performed on command execution</param>
        public UserAccessRelayCommand(Action action)
        {
            // Construct only after the application's MainWindow is a MainWindow; otherwise the
            // cast yields null and subscribing throws.
            this.action = action;
            (Application.Current.MainWindow as MainWindow).CurrentAccessLevelChanged += RelayCommand_CurrentAccessLevelChanged;
            (Application.Current.MainWindow as MainWindow).IsBatchLoggingChanged += RelayCommand_IsBatchLoggingChanged;
        }

        /// <summary>
        /// Logging state feeds CanExecute, so bound controls must re-query when it changes.
        /// </summary>
        private void RelayCommand_IsBatchLoggingChanged(object sender, EventArgs e)
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, null);
            }
        }

        private void RelayCommand_CurrentAccessLevelChanged(object sender, EventArgs e)
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, null);
            }
        }

        /// <summary>
        /// Creates a new command with access limited by user's level (Use "CanExecute" to control availabe of the command by external factors)
        /// </summary>
        /// <param name="action">Action that will be performed on command execution</param>
        public UserAccessRelayCommand(Action action, UserManager.AccessLevels level): this (action)
        {
            Level = level;
        }

        /// <summary>
        /// Pass whilstLogging false for commands that must stay blocked during batch logging.
        /// </summary>
        public UserAccessRelayCommand(Action action, UserManager.AccessLevels level, bool whilstLogging): this(action, level)
        {
            this.whilstLogging = whilstLogging;
        }

        #endregion //Constructors

        #region ICommand Members

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // Commands built with whilstLogging false are disabled while batch logging runs,
            // regardless of access level.
            if ( (!whilstLogging) && ((Application.Current.MainWindow as MainWindow).IsBatchLogging))
            {
                return false;
            }
            // Lower AccessLevels values mean more rights: the command is allowed when the current
            // level is at or below Level. With the default Level of None, only users whose level
            // is at or below None qualify.
            return (((Application.Current.MainWindow as MainWindow).CurrentAccessLevel <= Level) && IsEnabled);
        }

        public void Execute(object parameter)
        {
            if (action != null)
            {
                action();
            }
        }

        #endregion
    }
}
