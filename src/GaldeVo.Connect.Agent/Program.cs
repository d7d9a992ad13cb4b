// Builds the host from the command-line arguments and runs it until shutdown.
await GaldeVo.Connect.Agent.AgentHost.Build(args).RunAsync();
