/*
 * Sets up a single app-wide DryIoc container that maps service interfaces to their network and app
 * implementations, and exposes it through a static instance. SetupContainer must run before
 * Instance is used, because Instance stays null until then. A container passed in by the caller is
 * kept as-is; otherwise a new one is built and filled with the standard registrations.
 */
using NORVELOR.BusinessLogic.NetworkServices;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using NORVELOR.BusinessLogic.NetworkServices.Mocks;
using NORVELOR.BusinessLogic.Services;
using DryIoc;

namespace NORVELOR
{
    public class AppDIContainer
    {
		public static AppDIContainer Instance { get; private set; }
		public IContainer Container { get; set; }

		/// <summary>
		/// Private, so SetupContainer is the only way an instance is created.
		/// </summary>
		private AppDIContainer(IContainer container) => Container = container;

		public static void SetupContainer(IContainer predefinedContainer = null)
		{
			// A supplied container skips ResolveDependencies entirely, so the caller must register
			// everything it will later resolve.
			if (predefinedContainer == null)
			{
				// Builds the container with DryIoc's fast expression compiler turned off.
				predefinedContainer = new Container(Rules => Rules.WithoutFastExpressionCompiler());

                ResolveDependencies(predefinedContainer);
			}

			// Each call replaces Instance, so code that cached the earlier container keeps using
			// the old one.
			Instance = new AppDIContainer(predefinedContainer);
		}

        #region Dependency Resolvers
        /// <summary>
        /// Registers all dependencies in the IOC container at runtime
        /// </summary>
        static void ResolveDependencies(IContainer container)
        {

            //Configurations.
            container.Register<IServiceConfig, ServiceConfig>();

            //NetworkServices.
            container.Register<INewsNetworkService, NewsNetworkService>();
            container.Register<IFAQsNetworkService, FAQsNetworkService>();
            container.Register<ITipsNetworkService, TipsNetworkService>();
            container.Register<IContactsNetworkService, ContactsNetworkService>();
            container.Register<IAuthNetworkService, AuthNetworkService>();
            container.Register<IAccountService, AccountService>();
            container.Register<IUpdateProfileService, UpdateProfileService>();
            container.Register<ISetEBillStatusService, SetEBillStatusService>();
            container.Register<IPayBillService, PayBillService>();
            container.Register<ISavePaymentProfileService, SavePaymentProfileService>();
            container.Register<IGetPaymentProfilesService, GetPaymentProfilesService>();
            container.Register<IDeletePaymentProfileService, DeletePaymentProfileService>();
            container.Register<IPayBillWithProfileService, PayBillWithProfileService>();
            container.Register<IBillingHistoryService, BillingHistoryService>();
            container.Register<IGetBillingStatementPDFService, GetBillingStatementPDFService>();
			container.Register<IGetConsumptionDataService, GetConsumptionDataService>();
			container.Register<IGetBillForLocationService, GetBillForLocationService>();
            container.Register<IRebatesNetworkService, RebatesNetworkService>();
            container.Register<IRebateImageNetworkService, RebateImageNetworkService>();
            container.Register<ICheckGasAvailabilityService, CheckGasAvailabilityService>();
            container.Register<ISendPaymentSurveyService, SendPaymentSurveyService>();

            //Services.
            container.Register<ILocationService, LocationService>();
            // Singleton reuse gives one shared UserService per container, while the registrations
            // above use DryIoc's default transient reuse, which creates a new object on each
            // resolve.
            container.Register<IUserService, UserService>(Reuse.Singleton);
        }

        /// <summary>
        /// Runs the normal registrations first, then adds a mock registration for the same contacts
        /// service type.
        /// </summary>
        static void ResolveDependenciesWithMocks(IContainer container)
        {
            ResolveDependencies(container);
            container.Register<IContactsNetworkService, ContactsNetworkServiceMock>();
        }
        #endregion
    }
}
