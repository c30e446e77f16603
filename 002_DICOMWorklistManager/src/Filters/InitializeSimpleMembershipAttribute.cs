/*
 * Action filter that sets up the SimpleMembership user store the first time a decorated controller
 * or action runs. OnActionExecuting passes the three static fields to LazyInitializer, which
 * constructs the nested initializer at most once. The constructor does all the work: it creates
 * the users database if it is missing, then points WebSecurity at the UserProfile table. Any
 * failure surfaces as an InvalidOperationException.
 */
namespace DICOMWorklistManager.Filters
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Threading;
    using System.Web.Mvc;
    using WebMatrix.WebData;
    using DICOMWorklistManager.Models;

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class InitializeSimpleMembershipAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Static, so one setup is shared by every controller or action carrying the attribute. If
        /// the constructor throws, _isInitialized stays false and the next request tries again.
        /// </summary>
        private static SimpleMembershipInitializer _initializer;
        private static object _initializerLock = new object();
        private static bool _isInitialized;

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Ensure ASP.NET Simple Membership is initialized only once per app start
            LazyInitializer.EnsureInitialized(ref _initializer, ref _isInitialized, ref _initializerLock);
        }

        private class SimpleMembershipInitializer
        {
            public SimpleMembershipInitializer()
            {
                // Null turns off Entity Framework's database initializer for UsersContext. Opening
                // the context then neither creates nor checks the schema by itself, which leaves
                // creation to the explicit step below.
                Database.SetInitializer<UsersContext>(null);

                try
                {
                    using (var context = new UsersContext())
                    {
                        if (!context.Database.Exists())
                        {
                            // Create the SimpleMembership database without Entity Framework migration schema
                            ((IObjectContextAdapter)context).ObjectContext.CreateDatabase();
                        }
                    }

                    // Maps WebSecurity users onto UserProfile.UserId and UserProfile.UserName in
                    // the DefaultConnection database. autoCreateTables adds the membership tables
                    // when they are absent.
                    WebSecurity.InitializeDatabaseConnection("DefaultConnection", "UserProfile", "UserId", "UserName", autoCreateTables: true);
                }
                catch (Exception ex)
                {
                    // The original failure is kept as the InnerException.
                    throw new InvalidOperationException("The ASP.NET Simple Membership database could not be initialized. For more information, please see http://go.microsoft.com/fwlink/?LinkId=256588", ex);
                }
            }
        }
    }
}
