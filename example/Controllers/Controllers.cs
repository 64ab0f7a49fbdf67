/*
 * Gives FrameSDK's abstract controllers their concrete routes. Four API controllers sit under
 * api/<name> and eight log controllers under api/log/<name>. Each one takes the service that
 * AddFrameSDK registers and hands it to its base, so each route reaches a scoped service built for
 * that request.
 */
using FrameSDK.FrameApi.Services;
using FrameSDK.Logging.Services;
using Microsoft.AspNetCore.Mvc;
using Log = FrameSDK.FrameApi.Controllers.Log;

namespace FrameSDK.Example.Controllers;

// FrameSDK's controllers are abstract: each subclass here gives one of them its route.

[Route("api/[controller]")]
public class PageController(MenuService service) : FrameApi.Controllers.PageController(service) { }

[Route("api/[controller]")]
public class RightsController(RightsService service) : FrameApi.Controllers.RightsController(service) { }

/// <summary>
/// The route is api/Roles, taken from this class's name rather than the base's RolesX. The service
/// is whichever TRolesXService AddFrameSDK chose for the configured DbType.
/// </summary>
[Route("api/[controller]")]
public class RolesController(TRolesXService service) : FrameApi.Controllers.RolesXController(service) { }

[Route("api/[controller]")]
public class ModuleController(ModuleService service) : FrameApi.Controllers.ModuleController(service) { }

/// <summary>
/// [controller] uses the class name without its Controller suffix, so this answers api/log/Action.
/// </summary>
[Route("api/log/[controller]")]
public class ActionController(ActionService service) : Log.ActionController(service) { }

[Route("api/log/[controller]")]
public class CriticalController(CriticalService service) : Log.CriticalController(service) { }

[Route("api/log/[controller]")]
public class DebugController(DebugService service) : Log.DebugController(service) { }

[Route("api/log/[controller]")]
public class ErrorController(ErrorService service) : Log.ErrorController(service) { }

[Route("api/log/[controller]")]
public class InfoController(InfoService service) : Log.InfoController(service) { }

/// <summary>
/// It takes LogLoginService, not the LoginService that AddFrameSDK also registers.
/// </summary>
[Route("api/log/[controller]")]
public class LoginController(LogLoginService service) : Log.LoginController(service) { }

[Route("api/log/[controller]")]
public class TraceController(TraceService service) : Log.TraceController(service) { }

[Route("api/log/[controller]")]
public class WarningController(WarningService service) : Log.WarningController(service) { }
