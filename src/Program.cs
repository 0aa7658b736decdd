/*
 * Hosts the controllers and views, replying in Newtonsoft JSON that skips reference loops and
 * routing each request by controller, action and optional id.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllersWithViews()
    .AddNewtonsoftJson(o => o.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore);

var app = builder.Build();
app.MapControllerRoute("default", "{controller}/{action}/{id?}");
app.Run();
