CREATE TABLE InstanceLog (
    Id INTEGER PRIMARY KEY,
    FormId INTEGER NOT NULL,
    DTC TEXT NOT NULL,
    UserId TEXT,
    Status INTEGER NOT NULL DEFAULT 0,
    ReportingDate TEXT,
    InstanceDocPath TEXT NOT NULL DEFAULT '',
    EncryptedDocPath TEXT NOT NULL DEFAULT '',
    ErrorDocPath TEXT NOT NULL DEFAULT '',
    ErrorDesc TEXT,
    RenderedExcelDocPath TEXT NOT NULL DEFAULT ''
);

CREATE TABLE InstanceMetadataParams (
    InstanceLogId INTEGER NOT NULL REFERENCES InstanceLog (Id),
    ParamKey TEXT NOT NULL,
    ParamValue TEXT
);

CREATE TABLE Returns (
    Id INTEGER PRIMARY KEY,
    Name TEXT NOT NULL,
    IsLargeValidator INTEGER NOT NULL DEFAULT 0,
    InstanceNameSpace TEXT,
    Href TEXT,
    TaxonomyNameSpace TEXT,
    Version TEXT
);

CREATE TABLE BankDetail (
    BankCode TEXT,
    BankType TEXT,
    BankName TEXT,
    CRR TEXT
);

CREATE TABLE MetadataWS (
    ReturnId INTEGER NOT NULL,
    MandatoryFields TEXT,
    MetadataFields TEXT
);
