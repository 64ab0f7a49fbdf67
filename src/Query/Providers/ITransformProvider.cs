using System;
using System.Collections.Generic;
using FrameSDK.Query.Searchers;

namespace FrameSDK.Query.Providers;

/// <summary>
/// Typed transformation over a single <see cref="ConditionItem"/>.
/// The .NET runtime type of the model is passed positionally to
/// <see cref="Match"/> and <see cref="Transform"/>.
/// </summary>
public interface ITransformProvider
{
    /// <summary>
    /// Returns true if this provider can transform the given condition for the
    /// given model.
    /// </summary>
    bool Match(ConditionItem item, Type type);

    /// <summary>
    /// Produces zero or more rewritten conditions for the given item/model.
    /// </summary>
    IEnumerable<ConditionItem> Transform(ConditionItem item, Type type);
}
