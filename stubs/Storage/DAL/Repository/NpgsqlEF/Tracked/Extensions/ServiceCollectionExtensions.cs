// Stand-in for the maker's storage DAL: registers the stand-in StorageLogic over PostgreSQL.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Stepico.Storage.Branching;
using Stepico.Storage.Branching.Interfaces;

namespace Stepico.Storage.DAL.Repository.NpgsqlEF.Tracked.Extensions;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddStorageDal(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton(_ => NpgsqlDataSource.Create(configuration.GetConnectionString("StorageEntities")!));
        services.AddSingleton<IStorageLogic, StorageLogic>();
        return services;
    }
}
