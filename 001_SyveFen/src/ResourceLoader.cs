// Moved out of OBVENO_NUMBERS_OBFUSCATED.cs: the obfuscator's VM entry (ExecutionEngine, OperationSet), not rebuilt; left out of the build.
using OBVENO.Types;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Markup;
using Color = System.Drawing.Color;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using Candle = SyveFen.Candle;
using other = SyveFen.Indicators.other;

internal sealed class ResourceLoader
{
    /// <summary>
    /// One OperationSet is shared by every reader. Creation is serialized by the synchronized
    /// method, which locks on the type.
    /// </summary>
    private static OperationSet operations;
    /// <summary>
    /// The stream is cached per thread, so each thread opens and keeps its own stream. Callers
    /// share that stream's position within a thread.
    /// </summary>
    [ThreadStatic]
    private static Stream manifestStream;

    [MethodImpl(MethodImplOptions.Synchronized)]
    public static ExecutionEngine CreateReader()
    {
        if (ResourceLoader.operations != null)
            return new ExecutionEngine(ResourceLoader.operations);
        ResourceLoader.operations = new OperationSet();
        return new ExecutionEngine(ResourceLoader.operations);
    }

    public static Stream GetManifestStream()
    {
        if (ResourceLoader.manifestStream != null)
            return ResourceLoader.manifestStream;
        // The stream is null if no resource has this name, and then it is fetched again on the
        // next call.
        ResourceLoader.manifestStream = typeof (ResourceLoader).Assembly.GetManifestResourceStream("731697cc159d48799d2b477f5c0c3d86");
        return ResourceLoader.manifestStream;
    }
}
