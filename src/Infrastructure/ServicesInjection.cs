/*
 * Registers the application's services with the dependency-injection container and returns the
 * collection so calls can be chained. Most services are scoped to a single request.
 * ScheduleService runs as a hosted background service, SocketService is a single shared instance,
 * and SignalR's hub services are added as well.
 */
using Microsoft.Extensions.DependencyInjection;

using Com.Brimedor.Services.Interfaces;
using Com.Brimedor.Services.Impls;
using Microsoft.AspNetCore.SignalR;

namespace Com.Brimedor.Infrastructure
{
    public static class ServicesInjection
    {
       
        public static IServiceCollection RegisterServices(this IServiceCollection services)
        {
            services.AddScoped<IMailFactoryService, MailFactoryService>();
            services.AddScoped<ICommonService, CommonService>();
            services.AddScoped<IUserService, UserService>();
            services.AddScoped<IArticleService, ArticleService>();
            services.AddScoped<INotificationService, NotificationService>();
            services.AddScoped<IMailingService, MailingService>();
            services.AddScoped<IAnnotationService, AnnotationService>();
            services.AddHostedService<ScheduleService>();
            services.AddSingleton<SocketService>();
            services.AddSignalR();
            
            return services;
        }
    
    }


}
