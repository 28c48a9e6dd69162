/*
 * Parses the command line for the save command, then builds the services from the same arguments
 * inside middleware and runs the handler with them, disposing them once it returns.
 */
using System.CommandLine.Builder;
using System.CommandLine.NamingConventionBinder;
using System.CommandLine.Parsing;
using Microsoft.Extensions.DependencyInjection;
using NV.CLI.SyncStorage.CommandHandlers;
using NV.CLI.SyncStorage.Commands;
using NV.CLI.SyncStorage.Extensions;
using NV.CLI.SyncStorage.Interfaces;
using NV.CLI.SyncStorage.Services;

var command = new SaveCommand("Saves the sync storage of a branch from FLA_StorageDB to a JSON or binary file.")
{
    Handler = CommandHandler.Create(typeof(SaveCommandHandler).GetMethod(nameof(SaveCommandHandler.InvokeAsync))!)
};

// The services are built after parsing, so --help needs no "-s".
return await new CommandLineBuilder(command)
    .UseDefaults()
    .AddMiddleware(async (context, next) =>
    {
        var services = new ServiceCollection();
        services.AddConnectionStringsToConfiguration(args);
        services.AddSingleton<IFileManager, FileManager>();
        services.AddSingleton<ISyncStorageService, SyncStorageService>();
        services.AddTransient<SaveCommandHandler>();

        // The provider lives only until next returns, so the handler must finish its work inside
        // that call.
        await using var provider = services.BuildServiceProvider();
        context.BindingContext.AddService(_ => provider.GetRequiredService<SaveCommandHandler>());
        await next(context);
    })
    .Build()
    .InvokeAsync(args);
