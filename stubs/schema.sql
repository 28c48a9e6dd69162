-- Stand-in schema of FLA_StorageDB: the one table that the stand-in StorageLogic reads.
create table if not exists storage
(
    branch_id integer not null,
    key       bigint  not null,
    version   integer not null,
    data      bytea   not null,
    primary key (branch_id, key, version)
);
