/*
 * Carries two texts for one error. The base exception message holds the internal text, which is
 * read back through InternalErrorMessage. A separate field holds the text meant for the customer,
 * and callers can replace it through the setter.
 */
using System;

namespace Braranex.VisualizzaDoc.WinApp
{
    public class AppManagedException : Exception
    {
        private string _CustomerErrorMessage;

        public AppManagedException(string customerErrorMessage, string internalErrorMessage) : base(internalErrorMessage)
        {
            this._CustomerErrorMessage = customerErrorMessage;
        }
        /// <summary>
        /// The single text serves as both messages until CustomerErrorMessage is reassigned.
        /// </summary>
        public AppManagedException(string errorMessage): base(errorMessage)
        {
            this._CustomerErrorMessage = errorMessage;
        }

        public string CustomerErrorMessage
        {
            get {
                return _CustomerErrorMessage;
            }
            set {
                _CustomerErrorMessage = value;
            }
        }
        /// <summary>
        /// Contiene il messaggio in lingua inglese da mostrare come messaggio di errore
        /// </summary>
        public string InternalErrorMessage
        {
            get
            {
                return this.Message;
            }
        }
    }
}
