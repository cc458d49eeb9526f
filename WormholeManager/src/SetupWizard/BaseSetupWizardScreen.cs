using System.Windows.Forms;

namespace Wormhole.Manager.SetupWizard
{
    /// <summary>
    /// Base of the setup wizard's screens. The wizard shows a screen with DisplayControl and asks
    /// it for the next one with GetNextScreen, which returns null to stay.
    /// </summary>
    public class BaseSetupWizardScreen : UserControl
    {
        protected Label lblMessage;
        protected frmSetupWizard Wizard;

        /// <summary>
        /// Creates a screen without a wizard, for the designer.
        /// </summary>
        public BaseSetupWizardScreen()
        {
            lblMessage = new Label();
            lblMessage.Name = "lblMessage";
            lblMessage.AutoSize = false;
            Controls.Add(lblMessage);
        }

        /// <summary>
        /// Creates a screen of the given wizard.
        /// </summary>
        public BaseSetupWizardScreen(frmSetupWizard Wizard)
            : this()
        {
            this.Wizard = Wizard;
        }

        /// <summary>
        /// Called each time the screen is shown.
        /// </summary>
        public virtual void DisplayControl()
        {
        }

        /// <summary>
        /// True when the input of the screen is complete.
        /// </summary>
        public virtual bool ValidateInput()
        {
            return true;
        }

        /// <summary>
        /// Stores the input of the screen in the backup plan.
        /// </summary>
        public virtual void SaveInput()
        {
        }

        /// <summary>
        /// Shows why the input is not complete.
        /// </summary>
        public virtual void DisplayValidationError()
        {
        }

        /// <summary>
        /// Clears a shown validation error.
        /// </summary>
        public virtual void ResetValidationError()
        {
        }

        /// <summary>
        /// The screen that follows this one, or null to stay on this one.
        /// </summary>
        public virtual BaseSetupWizardScreen GetNextScreen()
        {
            return null;
        }

        /// <summary>
        /// Subscribes the screen to the engine events it follows while shown.
        /// </summary>
        protected virtual void RegisterSystemControllerEvents()
        {
        }

        /// <summary>
        /// Detaches what RegisterSystemControllerEvents attached.
        /// </summary>
        public virtual void UnRegisterSystemControllerEvents()
        {
        }
    }
}
