using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
    /// <summary>
    /// Base class for a <see cref="MnemonicProvider"/>
    /// </summary>
    public abstract class MnemonicProvider : Component
    {
        /// <summary>
        /// Keys are lower-cased mnemonic characters; a Hashtable allows a character at most once,
        /// so a repeated key would throw in Add.
        /// </summary>
        private Hashtable existingMnemonics = new Hashtable();
        private Hashtable dynamicMnemonics = new Hashtable();

        #region Protected Methods

        /// <summary>
        /// Applies the mnemonics to the collection of controls.
        /// </summary>
        protected abstract void Apply();

        /// <summary>
        /// Gets the non-dynamic mnemonics.
        /// </summary>
        protected abstract void GetExistingMnemonics();

        /// <summary>
        /// Clears the dynamically added mnemonics.
        /// </summary>
        protected abstract void ClearDynamicMnemonics();

        #endregion

        #region Protected Properties

        /// <summary>
        /// Hashtable containing keys that are the exiting, non-dynamic 
        /// mnemonics used for this control.
        /// </summary>
        internal Hashtable ExistingMnemonics
        {
            get { return existingMnemonics; }
        }
        /// <summary>
        /// Hashtable containing keys that are the dynamic mnemonics
        /// that are in use.
        /// </summary>
        internal Hashtable DynamicMnemonics
        {
            get { return dynamicMnemonics; }
        }

        #endregion
    }
}
