/// <summary>
/// Passes the arguments and console streams to GgufWorkerAdapter.RunAsync without cancellation; its
/// integer result becomes the exit code.
/// </summary>
internal class Program
{
    private static async Task<int> Main(string[] args)
    {
        return await GgufWorkerAdapter
            .RunAsync(args, Console.In, Console.Out, Console.Error, CancellationToken.None)
            .ConfigureAwait(false);
    }
}
