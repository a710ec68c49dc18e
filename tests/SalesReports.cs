using MessageBus;
using MessageBus.Tests;

namespace SalesReports;

public sealed class RunReport : Command
{
}

/// <summary>The SalesReports context: records RunReport and handles no event.</summary>
public sealed class ReportEndPoint : RecordingEndPoint
{
    public ReportEndPoint() => RegisterCommandHandler<RunReport>(Record);
}
