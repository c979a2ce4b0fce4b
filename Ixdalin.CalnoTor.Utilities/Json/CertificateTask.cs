namespace Ixdalin.CalnoTor.Utilities.Json
{
    #region Using Directive

    using System;

    #endregion

    /// <summary>
    /// The certificate task
    /// </summary>
    /// <typeparam name="TParam">The type of the task parameters.</typeparam>
    public class CertificateTask<TParam> where TParam : class
    {
        #region Public properties

        /// <summary>
        /// Gets the task action.
        /// </summary>
        /// <value>
        /// The task action.
        /// </value>
        public string action { get; private set; }

        /// <summary>
        /// Gets the task parameter.
        /// </summary>
        /// <value>
        /// The task parameters.
        /// </value>
        public TParam parameters { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateTask{TParam}"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="parameters">The parameters.</param>
        /// <exception cref="System.ArgumentNullException">parameters</exception>
        /// <exception cref="System.NotSupportedException">Move task currently not yet supprted</exception>
        /// <exception cref="System.NotSupportedException">Copy task currently not yet supprted</exception>
        /// <exception cref="System.ArgumentException">
        /// Value must be of type CertificateKeyGenParameters;parameters
        /// </exception>
        public CertificateTask(CertificateTaskType action, TParam parameters)
        {
            // The null check runs before the action check. A null argument therefore throws
            // ArgumentNullException even for Move or Copy.
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            switch (action)
            {
                // Only KeyGen checks the parameter type. An action value not listed in this switch
                // is accepted without any check.
                case CertificateTaskType.KeyGen:
                    if (!(parameters is CertificateKeyGenParameters))
                    {
                        throw new ArgumentException("Value must be of type CertificateKeyGenParameters", nameof(parameters));
                    }

                    break;

                case CertificateTaskType.Move:
                    throw new NotSupportedException("Move task currently not yet supprted");

                case CertificateTaskType.Copy:
                    throw new NotSupportedException("Copy task currently not yet supprted");
            }

            // The stored action is the enum name in lower case, so KeyGen becomes "keygen".
            // Renaming an enum member changes this string.
            this.action = action.ToString().ToLowerInvariant();
            this.parameters = parameters;
        }
        #endregion
    }
}
