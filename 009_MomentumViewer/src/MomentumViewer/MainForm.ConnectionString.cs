/*
 * Builds the connection string the main form uses. It first reads a configured setting, then runs
 * it through a fixed series of builder stages. The chosen string is parsed into an
 * EntityConnectionStringBuilder, a DbProviderFactory and a provider-level
 * DbConnectionStringBuilder are obtained from it, five keys are set from form fields, and the
 * result is written back. A failed attempt can be retried once with string-table entry 64474. If
 * the result still fails the Holder0072 test and an error was caught, a dialog names the failing
 * stage.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.Windows.Forms;
using Singletons;

namespace MomentumViewer
{

    public partial class MainForm : Form
    {
        /// <summary>
        /// Returns connectionString as it stands when both attempts are done, which is still
        /// string.Empty when neither reached its final assignment.
        /// </summary>
        private string LoadConnectionString()
        {
            string errorFormat = StringTable.ReadString(64406);
            // currentStep is set before each stage, so after an exception it still names the stage
            // that threw, and the dialog reports that stage.
            string currentStep = string.Empty;
            string connectionString = string.Empty;
            string configuredConnectionString = string.Empty;

            // Any failure while reading the setting is swallowed. configuredConnectionString then
            // stays string.Empty and goes on to the Holder0072 test below.
            try
            {
                ConnectionStringSettings connectionSettings = SingletonHolder066.
                    Call(SingletonHolder1433.
                    Invoke(),
                        StringTable.ReadString(64435)
                        );

                // When no setting is returned, configuredConnectionString keeps its starting
                // value.
                if (connectionSettings != null)
                {
                    configuredConnectionString = ConnectionStringReader.
                        Call(connectionSettings);
                }
            }
            catch
            {
                //Do Nothing;
            }

            // errorMessage changes only when an attempt throws, and the closing dialog depends on
            // that.
            string errorMessage = string.Empty;
            try
            {
                string entityConnectionString;

                // The Holder0072 test on the configured value decides whether string-table entry
                // 64474 is used in its place.
                if (Holder0072.
                    Invoke(configuredConnectionString))
                {
                    entityConnectionString = StringTable.ReadString(64474);
                }
                else
                {
                    entityConnectionString = configuredConnectionString;
                }

                currentStep = StringTable.ReadString(64704);
                // The later stages read their provider information from this parsed builder.
                EntityConnectionStringBuilder entityBuilder = 
                    EntityBuilderFactory.Invoke(entityConnectionString);

                currentStep = StringTable.ReadString(64733);

                DbProviderFactory providerFactory = ProviderFactoryResolver.
                    Invoke(SingletonHolder0974.Call(entityBuilder));

                currentStep = StringTable.ReadString(64748);

                // SentinelHolder148 gets the provider-level builder from the factory resolved just
                // above, so this stage needs that factory first.
                DbConnectionStringBuilder providerBuilder = SentinelHolder148.
                    Call(providerFactory);

                currentStep = StringTable.ReadString(64765);

                // The five SentinelHolder057 calls come after InstanceHolder151, so each one works
                // on a builder already loaded from Holder0372's value for entityBuilder.
                InstanceHolder151.Call(providerBuilder,
                    Holder0372.Call(entityBuilder));

                SentinelHolder057.Call(providerBuilder,
                    StringTable.ReadString(64800), firstConnectionValue);

                SentinelHolder057.Call(providerBuilder,
                    StringTable.ReadString(64813), databaseName2);

                SentinelHolder057.Call(providerBuilder,
                    StringTable.ReadString(64830), lastWarningText);

                SentinelHolder057.Call(providerBuilder,
                    StringTable.ReadString(64845), fourthConnectionValue);

                SentinelHolder057.Call(providerBuilder,
                    StringTable.ReadString(31461), configFilePath);

                currentStep = StringTable.ReadString(64862);
                // The provider builder's string is written back into entityBuilder before the
                // final string is taken. An exception anywhere earlier leaves connectionString
                // unchanged.
                Holder0773.Call(entityBuilder,
                    SingletonHolder1432.Call(providerBuilder));

                currentStep = StringTable.ReadString(64905);
                connectionString = SingletonHolder1432.
                    Call(entityBuilder);
            }
            catch (Exception ex)
            {
                // currentStep is left as it was, so the message and the stage name stay paired.
                errorMessage = ExceptionMessageFormatter.
                    Call(ex);
            }

            // The retry runs only when the Holder0072 test still holds for the result and
            // Holder0043 holds for the configured value against entry 64474.
            if (Holder0072.Invoke(connectionString))
            {
                if (Holder0043.Invoke(configuredConnectionString,
                    StringTable.ReadString(64474)))
                {
                    try
                    {
                        // configuredConnectionString is overwritten here. The stages below repeat
                        // the first attempt one for one, so both paths set the same keys and
                        // report the same stage names.
                        configuredConnectionString = StringTable.ReadString(64474);
                        currentStep = StringTable.ReadString(64704);
                        EntityConnectionStringBuilder defaultEntityBuilder = 
                            EntityBuilderFactory.Invoke(configuredConnectionString);

                        currentStep = StringTable.ReadString(64733);

                        DbProviderFactory defaultProviderFactory = ProviderFactoryResolver.
                            Invoke(SingletonHolder0974.Call(defaultEntityBuilder));

                        currentStep = StringTable.ReadString(64748);

                        DbConnectionStringBuilder defaultProviderBuilder = SentinelHolder148.
                            Call(defaultProviderFactory);

                        currentStep = StringTable.ReadString(64765);

                        InstanceHolder151.Call(defaultProviderBuilder,
                            Holder0372.Call(defaultEntityBuilder));

                        SentinelHolder057.Call(defaultProviderBuilder,
                            StringTable.ReadString(64800), firstConnectionValue);

                        SentinelHolder057.Call(defaultProviderBuilder,
                            StringTable.ReadString(64813), databaseName2);

                        SentinelHolder057.Call(defaultProviderBuilder,
                            StringTable.ReadString(64830), lastWarningText);

                        SentinelHolder057.Call(defaultProviderBuilder,
                            StringTable.ReadString(64845), fourthConnectionValue);

                        SentinelHolder057.Call(defaultProviderBuilder,
                            StringTable.ReadString(31461), configFilePath);

                        currentStep = StringTable.ReadString(64862);
                        Holder0773.Call(defaultEntityBuilder,
                            SingletonHolder1432.Call(defaultProviderBuilder));

                        currentStep = StringTable.ReadString(64905);
                        connectionString = SingletonHolder1432.
                            Call(defaultEntityBuilder);
                    }
                    catch (Exception defaultException)
                    {
                        // Any error from the first attempt is replaced by this one, and
                        // currentStep by the retry's failing stage.
                        errorMessage = ExceptionMessageFormatter.
                            Call(defaultException);
                    }
                }
            }

            // A dialog appears only when the Holder0072 test holds for the result and not for
            // errorMessage.
            if (Holder0072.Invoke(connectionString))
            {
                if (
                    !Holder0072.
                    Invoke(errorMessage)
                    )
                {
                    // The text comes from errorFormat filled with currentStep, entry 5061 and
                    // errorMessage.
                    DialogResult dialogResult = Holder1532.
                        Invoke(InstanceHolder096.
                        Invoke(errorFormat,
                            currentStep,
                                StringTable.ReadString(5061),
                            errorMessage
                            ));
                }
            }

            // Callers receive this string whether or not the dialog was shown.
            return connectionString;
        }
    }
}
