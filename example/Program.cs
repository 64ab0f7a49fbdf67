/*
 * Hosts the example: it registers controllers and FrameSDK, adds FrameSDK's middleware, then maps
 * the controllers.
 */
using FrameSDK.Extensions;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddFrameSDK(builder.Configuration);

var app = builder.Build();
app.UseFrameSDK();
app.MapControllers();
app.Run();

public partial class Program { }
