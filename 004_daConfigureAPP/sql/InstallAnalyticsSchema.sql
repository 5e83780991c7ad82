-- The Digital Analytics database: the tables, index, constraint and function that
-- da_DataProcessAPP reads and writes. Run by da_ConfigureAPP on the new, empty analytics
-- database. The data process fills the tables; this script adds only the one control row.
-- shdServiceHours is copied from the company's ShServiceHours by UpdateAnalyticsSchema.sql.

CREATE TABLE dbo.aidCollectedMetrics (
    MetricDate    DATETIME NULL,
    MetricName    VARCHAR(50) NULL,
    MetricValue   INT NULL
);

CREATE TABLE dbo.aidControl (
    DAVersion                VARCHAR(50) NULL,
    LastGLTransDetailsDate   DATETIME NULL,
    SchemaVersion            VARCHAR(20) NOT NULL
);

CREATE TABLE dbo.aidDiagnosticContraints (
    ConstraintID   INT NOT NULL PRIMARY KEY,
    JoinClause     VARCHAR(4000) NOT NULL,
    PrognosisID    INT NOT NULL,
    SourceID       INT NOT NULL,
    WHEREClause    VARCHAR(4000) NOT NULL
);

CREATE TABLE dbo.aidDiagnosticIssues (
    IssueID              INT IDENTITY(1,1) NOT NULL,
    DisplayColumnValue   VARCHAR(255) NULL,
    PrognosisID          INT NULL,
    RecordID             INT NULL,
    SourceID             INT NULL
);

CREATE TABLE dbo.aidDiagnosticPrognoses (
    PrognosisID   INT NOT NULL PRIMARY KEY
);

CREATE TABLE dbo.aidDiagnosticSources (
    SourceID            INT NOT NULL PRIMARY KEY,
    DisplayColumnName   VARCHAR(128) NOT NULL,
    KeyColumnName       VARCHAR(128) NOT NULL,
    [Name]              VARCHAR(128) NOT NULL
);

CREATE TABLE dbo.aidWorkInProgress (
    WorkID      INT NOT NULL PRIMARY KEY,
    Initiated   DATETIME NOT NULL,
    UserName    VARCHAR(100) NOT NULL
);

CREATE TABLE dbo.apdVendors (
    VendorID              INT NULL,
    Address               VARCHAR(255) NULL,
    City                  VARCHAR(100) NULL,
    Contact               VARCHAR(100) NULL,
    CreateDate            DATETIME NULL,
    CreatorID             INT NULL,
    Fax                   VARCHAR(100) NULL,
    Invoices              VARCHAR(100) NULL,
    LastUpdate            DATETIME NULL,
    Orders                VARCHAR(100) NULL,
    Phone                 VARCHAR(100) NULL,
    [State]               VARCHAR(100) NULL,
    UpdaterID             INT NULL,
    VendorAccountNumber   VARCHAR(100) NULL,
    VendorName            VARCHAR(100) NULL,
    VendorNumber          VARCHAR(100) NULL,
    Zip                   VARCHAR(100) NULL
);

CREATE TABLE dbo.ardAgingDetails (
    RecordID            INT NULL,
    CustomerID          INT NULL,
    [Date]              DATETIME NULL,
    DueDate             DATETIME NULL,
    EFTReference        VARCHAR(100) NULL,
    InvoiceID           INT NULL,
    MasterRecordID      INT NULL,
    OpenAmount          DECIMAL(19,4) NULL,
    ReceiptNumber       VARCHAR(100) NULL,
    TransactionTypeID   INT NULL
);

CREATE TABLE dbo.ardCustomers (
    CustomerID                  INT NULL,
    Active                      BIT NULL,
    ActualMeterClicks           DECIMAL(19,4) NULL,
    Address                     VARCHAR(255) NULL,
    ARContactID                 INT NULL,
    BaseAndOverageMeterClicks   DECIMAL(19,4) NULL,
    BaseMeterClicks             DECIMAL(19,4) NULL,
    BillToID                    INT NULL,
    BranchID                    INT NULL,
    City                        VARCHAR(100) NULL,
    Cost                        DECIMAL(19,4) NULL,
    CostLabor                   DECIMAL(19,4) NULL,
    CostOther                   DECIMAL(19,4) NULL,
    CostParts                   DECIMAL(19,4) NULL,
    CostSupplies                DECIMAL(19,4) NULL,
    Country                     VARCHAR(100) NULL,
    CreateDate                  DATETIME NULL,
    CreatorID                   INT NULL,
    CustomerName                VARCHAR(100) NULL,
    CustomerNumber              VARCHAR(100) NULL,
    CustomerType                VARCHAR(100) NULL,
    CustomerTypeDescription     VARCHAR(100) NULL,
    Due                         DECIMAL(19,4) NULL,
    EIN                         VARCHAR(100) NULL,
    eInfoEnabled                BIT NULL,
    eInfoUsers                  INT NULL,
    Email                       VARCHAR(100) NULL,
    Fax                         VARCHAR(100) NULL,
    FirstSODate                 DATETIME NULL,
    Invoices                    VARCHAR(100) NULL,
    LastUpdate                  DATETIME NULL,
    LocationID                  INT NULL,
    Margin                      DECIMAL(19,4) NULL,
    MarginPercent               DECIMAL(19,4) NULL,
    OnHoldCode                  VARCHAR(100) NULL,
    Orders                      VARCHAR(100) NULL,
    OverageMeterClicks          DECIMAL(19,4) NULL,
    ParentCustomerID            INT NULL,
    Phone1                      VARCHAR(100) NULL,
    Revenue                     DECIMAL(19,4) NULL,
    SalesRepID                  INT NULL,
    ShipTo                      VARCHAR(100) NULL,
    [State]                     VARCHAR(100) NULL,
    TaxCodeID                   INT NULL,
    TechnicianID                INT NULL,
    Unapplied                   DECIMAL(19,4) NULL,
    UnderageMeterClicks         DECIMAL(19,4) NULL,
    UpdaterID                   INT NULL,
    Zip                         VARCHAR(100) NULL
);

CREATE TABLE dbo.ardCustTransDetails (
    RowID                       INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ActualMeterClicks           DECIMAL(19,4) NULL,
    Amount                      DECIMAL(19,4) NULL,
    BaseAndOverageMeterClicks   DECIMAL(19,4) NULL,
    BaseMeterClicks             DECIMAL(19,4) NULL,
    BillToID                    INT NULL,
    CalculatedOutCost           DECIMAL(19,4) NULL,
    ContractID                  INT NULL,
    Cost                        DECIMAL(19,4) NULL,
    CustomerID                  INT NULL,
    [Date]                      DATETIME NULL,
    [Description]               VARCHAR(255) NULL,
    DetailID1                   INT NULL,
    DetailID2                   INT NULL,
    DetailID3                   INT NULL,
    DetailTypeID                INT NULL,
    EquipmentID                 INT NULL,
    FinancialClassID            INT NULL,
    FulfillID                   INT NULL,
    InvoiceID                   INT NULL,
    ItemID                      INT NULL,
    MakeID                      INT NULL,
    MeterID                     INT NULL,
    ModelID                     INT NULL,
    OutCost                     DECIMAL(19,4) NULL,
    OutCostExtended             DECIMAL(19,4) NULL,
    OutCostRate                 DECIMAL(19,4) NULL,
    OverageMeterClicks          DECIMAL(19,4) NULL,
    OverrideOutCost             BIT NULL,
    ParentCustomerID            INT NULL,
    ParentItemID                INT NULL,
    Period                      INT NULL,
    Quantity                    DECIMAL(19,4) NULL,
    ShipToID                    INT NULL,
    TransactionTypeID           INT NULL,
    UnderageMeterClicks         DECIMAL(19,4) NULL,
    UseBaseOutCost              BIT NULL,
    Void                        BIT NULL
);

CREATE TABLE dbo.ardCustTransDistributions (
    ParentRowID                 INT NULL,
    CoveragePeriod              INT NULL,
    ActualMeterClicks           DECIMAL(19,4) NULL,
    Amount                      DECIMAL(19,4) NULL,
    BaseAndOverageMeterClicks   DECIMAL(19,4) NULL,
    BaseMeterClicks             DECIMAL(19,4) NULL,
    Cost                        DECIMAL(19,4) NULL,
    OverageMeterClicks          DECIMAL(19,4) NULL,
    UnderageMeterClicks         DECIMAL(19,4) NULL
);

CREATE TABLE dbo.ardCustTransDistSummary (
    ActualMeterClicks           DECIMAL(19,4) NULL,
    BaseAndOverageMeterClicks   DECIMAL(19,4) NULL,
    BaseMeterClicks             DECIMAL(19,4) NULL,
    BillToID                    INT NULL,
    ContractID                  INT NULL,
    Cost                        DECIMAL(19,4) NULL,
    CostLabor                   DECIMAL(19,4) NULL,
    CostOther                   DECIMAL(19,4) NULL,
    CostParts                   DECIMAL(19,4) NULL,
    CostSupplies                DECIMAL(19,4) NULL,
    CostSuppliesBW              DECIMAL(19,4) NULL,
    CostSuppliesColor           DECIMAL(19,4) NULL,
    CoveragePeriod              INT NULL,
    CustomerID                  INT NULL,
    EquipmentID                 INT NULL,
    ItemID                      INT NULL,
    MeterID                     INT NULL,
    ModelID                     INT NULL,
    OverageMeterClicks          DECIMAL(19,4) NULL,
    Revenue                     DECIMAL(19,4) NULL,
    ShipToID                    INT NULL,
    UnderageMeterClicks         DECIMAL(19,4) NULL
);

CREATE TABLE dbo.ardInvoices (
    InvoiceID           INT NULL,
    BillToID            INT NULL,
    BranchID            INT NULL,
    CreateDate          DATETIME NULL,
    CreatorID           INT NULL,
    CustomerID          INT NULL,
    [Date]              DATETIME NULL,
    Due                 DECIMAL(19,4) NULL,
    DueDate             DATETIME NULL,
    DueDays             INT NULL,
    InvoiceNumber       VARCHAR(100) NULL,
    ShipToID            INT NULL,
    Tax                 DECIMAL(19,4) NULL,
    Total               DECIMAL(19,4) NULL,
    TransactionTypeID   INT NULL,
    [Type]              VARCHAR(100) NULL,
    VOID                BIT NULL
);

CREATE TABLE dbo.ardReceiptDetails (
    ReceiptID          INT NULL,
    DetailID           INT NULL,
    Amount             DECIMAL(19,4) NULL,
    BackOrdered        DECIMAL(19,4) NULL,
    Canceled           DECIMAL(19,4) NULL,
    IsReturn           BIT NULL,
    IsRTVReturn        BIT NULL,
    LastUpdate         DATETIME NULL,
    MfgNumber          VARCHAR(100) NULL,
    Ordered            DECIMAL(19,4) NULL,
    Quantity           DECIMAL(19,4) NULL,
    QuantityReversed   DECIMAL(19,4) NULL,
    UnVouchered        DECIMAL(19,4) NULL,
    Vouchered          DECIMAL(19,4) NULL
);

CREATE TABLE dbo.cbdCashRegister (
    RegisterID   INT NULL,
    Cleared      BIT NULL,
    GLID         INT NULL
);

CREATE TABLE dbo.cmdContacts (
    ContactID       INT NULL,
    Address         VARCHAR(255) NULL,
    City            VARCHAR(100) NULL,
    ContactNumber   VARCHAR(100) NULL,
    Country         VARCHAR(100) NULL,
    CreateDate      DATETIME NULL,
    CreatorID       INT NULL,
    Email           VARCHAR(100) NULL,
    Fax             VARCHAR(100) NULL,
    FirstName       VARCHAR(100) NULL,
    LastName        VARCHAR(100) NULL,
    LastUpdate      DATETIME NULL,
    Phone1          VARCHAR(100) NULL,
    PrefFullName    VARCHAR(100) NULL,
    [State]         VARCHAR(100) NULL,
    UpdatorID       INT NULL,
    Zip             VARCHAR(100) NULL
);

CREATE TABLE dbo.gldAccounts (
    AccountID       INT NULL,
    AccountClass    VARCHAR(100) NULL,
    AccountName     VARCHAR(100) NULL,
    AccountNumber   VARCHAR(100) NULL,
    AccountType     VARCHAR(100) NULL,
    AccountTypeID   INT NULL,
    Active          BIT NULL,
    Balance         DECIMAL(19,4) NULL
);

CREATE TABLE dbo.gldBalanceSheetGroups (
    BalanceSheetGroupID       INT NULL,
    Active                    BIT NULL,
    BalanceSheetGroupName     VARCHAR(100) NULL,
    BalanceSheetGroupNumber   VARCHAR(100) NULL,
    GLPayableAccountID        INT NULL,
    GLReceivableAccountID     INT NULL,
    IsMainBalanceSheetGroup   BIT NULL
);

CREATE TABLE dbo.gldBranches (
    BranchID       INT NULL,
    Active         BIT NULL,
    BranchName     VARCHAR(100) NULL,
    BranchNumber   VARCHAR(100) NULL
);

CREATE TABLE dbo.gldDepartments (
    DeptID       INT NULL,
    Active       BIT NULL,
    DeptName     VARCHAR(100) NULL,
    DeptNumber   VARCHAR(100) NULL
);

CREATE TABLE dbo.gldDivisions (
    DivisionID       INT NULL,
    Active           BIT NULL,
    DivisionName     VARCHAR(100) NULL,
    DivisionNumber   VARCHAR(100) NULL,
    IsMainDivision   BIT NULL
);

CREATE TABLE dbo.gldFiscalPeriodContexts (
    FiscalPeriod        INT NULL,
    CalendarBegMonth    VARCHAR(3) NULL,
    CalendarEndMonth    VARCHAR(3) NULL,
    CalendarQuarter     INT NULL,
    FiscalMonth         INT NULL,
    FiscalQuarter       INT NULL,
    FiscalYear          INT NULL,
    FiscalYearQuarter   INT NULL,
    RelativeMonth       INT NULL,
    RelativePeriod      INT NULL,
    RelativeYear        INT NULL
);

CREATE TABLE dbo.gldIntervalNames (
    [Interval] VARCHAR(10) NULL,
    [Name]     VARCHAR(20) NULL
);

CREATE TABLE dbo.gldIntervalPeriods (
    [Interval]     VARCHAR(10) NULL,
    FiscalPeriod   INT NULL
);

CREATE TABLE dbo.gldSubDetails (
    AccountID                         INT NULL,
    Amount                            DECIMAL(19,4) NULL,
    BalanceSheetGroupID               INT NULL,
    BillableCopies                    DECIMAL(19,4) NULL,
    BillToID                          INT NULL,
    BranchID                          INT NULL,
    ContractID                        INT NULL,
    CountedCopies                     DECIMAL(19,4) NULL,
    CoveredCopies                     DECIMAL(19,4) NULL,
    CreateDate                        DATETIME NULL,
    CreatorID                         INT NULL,
    CustomerID                        INT NULL,
    [Date]                            DATETIME NULL,
    DeptID                            INT NULL,
    [Description]                     VARCHAR(255) NULL,
    DivisionID                        INT NULL,
    EquipmentID                       INT NULL,
    FromDate                          DATETIME NULL,
    FromPeriod                        INT NULL,
    InterCompanyBalanceSheetGroupID   INT NULL,
    IsTypeIS                          BIT NULL,
    ItemID                            INT NULL,
    MeterID                           INT NULL,
    ModelID                           INT NULL,
    OutCost                           DECIMAL(19,4) NULL,
    ParentItemID                      INT NULL,
    ParentModelID                     INT NULL,
    Period                            INT NULL,
    Reference                         VARCHAR(100) NULL,
    SalesRepID                        INT NULL,
    ShipToID                          INT NULL,
    SubReference                      VARCHAR(100) NULL,
    TechnicianID                      INT NULL,
    ToDate                            DATETIME NULL,
    ToPeriod                          INT NULL,
    TransactionTypeID                 INT NULL,
    VendorID                          INT NULL
);

CREATE TABLE dbo.icdBins (
    BinID         INT NULL,
    Active        BIT NULL,
    Bin           VARCHAR(100) NULL,
    [Description] VARCHAR(255) NULL,
    WarehouseID   INT NULL
);

CREATE TABLE dbo.icdItems (
    ItemID                      INT NULL,
    Active                      BIT NULL,
    Allocated                   DECIMAL(19,4) NULL,
    BaseOutCost                 DECIMAL(19,4) NULL,
    Category                    VARCHAR(100) NULL,
    CategoryID                  INT NULL,
    Cost                        DECIMAL(19,4) NULL,
    CreateDate                  DATETIME NULL,
    CreatorID                   INT NULL,
    DefaultPrice                DECIMAL(19,4) NULL,
    [Description]               VARCHAR(255) NULL,
    EnableContractUsageLimits   BIT NULL,
    EquipmentCode               VARCHAR(100) NULL,
    EquipmentCodeDescription    VARCHAR(100) NULL,
    InventoryCode               VARCHAR(100) NULL,
    InventoryCodeID             INT NULL,
    Item                        VARCHAR(100) NULL,
    LastUpdate                  DATETIME NULL,
    ModelID                     INT NULL,
    OEMNumber                   VARCHAR(100) NULL,
    OnHandCost                  DECIMAL(19,4) NULL,
    PrefMfgNumber               VARCHAR(100) NULL,
    PrefVendorID                INT NULL,
    SalesCodeID                 INT NULL,
    ServiceCode                 VARCHAR(100) NULL,
    ServiceCodeID               INT NULL,
    Tax                         DECIMAL(19,4) NULL,
    TaxFlag                     BIT NULL,
    [Type]                      VARCHAR(100) NULL,
    UOM                         VARCHAR(100) NULL,
    UsageLimitMeterTypeID       INT NULL,
    UseBaseOutCost              BIT NULL,
    Weight                      DECIMAL(19,4) NULL
);

CREATE TABLE dbo.icdItemValues (
    ItemID     INT NULL,
    DaysAgo    INT NULL,
    COGS       DECIMAL(19,4) NULL,
    EndCost    DECIMAL(19,4) NULL,
    Quantity   DECIMAL(19,4) NULL,
    Turnover   DECIMAL(19,4) NULL
);

CREATE TABLE dbo.icdMakes (
    MakeID        INT NULL,
    CreateDate    DATETIME NULL,
    CreatorID     INT NULL,
    [Description] VARCHAR(255) NULL,
    LastUpdate    DATETIME NULL,
    Make          VARCHAR(100) NULL
);

CREATE TABLE dbo.icdModelCategories (
    ModelCategoryID   INT NULL,
    [Description]     VARCHAR(255) NULL,
    ModelCategory     VARCHAR(100) NULL
);

CREATE TABLE dbo.icdModels (
    ModelID                     INT NULL,
    ActualMeterClicks           DECIMAL(19,4) NULL,
    BaseAndOverageMeterClicks   DECIMAL(19,4) NULL,
    BaseMeterClicks             DECIMAL(19,4) NULL,
    Cost                        DECIMAL(19,4) NULL,
    CreateDate                  DATETIME NULL,
    CreatorID                   INT NULL,
    [Description]               VARCHAR(255) NULL,
    LastUpdate                  DATETIME NULL,
    MakeID                      INT NULL,
    Margin                      DECIMAL(19,4) NULL,
    MarginPercent               DECIMAL(19,4) NULL,
    Model                       VARCHAR(100) NULL,
    ModelCategoryID             INT NULL,
    OverageMeterClicks          DECIMAL(19,4) NULL,
    Revenue                     DECIMAL(19,4) NULL,
    UnderageMeterClicks         DECIMAL(19,4) NULL
);

CREATE TABLE dbo.icdSalesCodes (
    SalesCodeID   INT NULL,
    SalesCode     VARCHAR(100) NULL,
    SalesDeptID   INT NULL
);

CREATE TABLE dbo.icdWarehouses (
    WarehouseID   INT NULL,
    Active        BIT NULL,
    [Description] VARCHAR(255) NULL,
    Warehouse     VARCHAR(100) NULL
);

CREATE TABLE dbo.mtdMeterCollectionHistory (
    BilledContractCount        INT NULL,
    BilledMeterCount           INT NULL,
    BranchID                   INT NULL,
    CollectedContractCount     INT NULL,
    CollectedMeterCount        INT NULL,
    CollectionDate             DATETIME NULL,
    DivisionID                 INT NULL,
    MeterSourceID              INT NULL,
    OutstandingContractCount   INT NULL,
    OutstandingMeterCount      INT NULL,
    PastDueContractCount       INT NULL,
    PastDueMeterCount          INT NULL,
    ProcessDate                DATETIME NULL
);

CREATE TABLE dbo.mtdMeterCollectionMetrics (
    BilledContractCount        INT NULL,
    BilledMeterCount           INT NULL,
    BranchID                   INT NULL,
    CollectedContractCount     INT NULL,
    CollectedMeterCount        INT NULL,
    CollectionDate             DATETIME NULL,
    ContractCodeID             INT NULL,
    CustomerID                 INT NULL,
    DivisionID                 INT NULL,
    LocationID                 INT NULL,
    MeterSourceID              INT NULL,
    MeterTypeID                INT NULL,
    OutstandingContractCount   INT NULL,
    OutstandingMeterCount      INT NULL,
    PastDueContractCount       INT NULL,
    PastDueMeterCount          INT NULL,
    ProcessDate                DATETIME NULL
);

CREATE TABLE dbo.mtdMeterReadingMetrics (
    BilledEquipmentCount        INT NULL,
    BranchID                    INT NULL,
    CollectedEquipmentCount     INT NULL,
    CollectionDate              DATETIME NULL,
    DivisionID                  INT NULL,
    LocationID                  INT NULL,
    OutstandingEquipmentCount   INT NULL,
    PastDueEquipmentCount       INT NULL,
    ProcessDate                 DATETIME NULL
);

CREATE TABLE dbo.mtdMeters (
    MeterID       INT NULL,
    MeterTypeID   INT NULL
);

CREATE TABLE dbo.mtdMeterSources (
    MeterSourceID   INT NULL,
    [Description]   VARCHAR(255) NULL,
    MeterSource     VARCHAR(100) NULL
);

CREATE TABLE dbo.mtdMeterTypes (
    MeterTypeID           INT NULL,
    CreateDate            DATETIME NULL,
    CreatorID             INT NULL,
    [Description]         VARCHAR(255) NULL,
    MeterType             VARCHAR(100) NULL,
    MeterTypeCategory     VARCHAR(100) NULL,
    MeterTypeCategoryID   INT NULL
);

CREATE TABLE dbo.scdBillCodes (
    BillCodeID    INT NULL,
    BillCode      VARCHAR(100) NULL,
    CreateDate    DATETIME NULL,
    CreatorID     INT NULL,
    [Description] VARCHAR(255) NULL,
    LastUpdate    DATETIME NULL,
    MileageRate   DECIMAL(19,4) NULL,
    TravelBase    DECIMAL(19,4) NULL,
    TravelRate    DECIMAL(19,4) NULL
);

CREATE TABLE dbo.scdCalls (
    CallID              INT NULL,
    CallNumber          VARCHAR(100) NULL,
    CallTypeID          INT NULL,
    CloseDate           DATETIME NULL,
    ContractID          INT NULL,
    OnHoldCodeID        INT NULL,
    OnHoldDescription   VARCHAR(100) NULL,
    OpenDate            DATETIME NULL,
    RescheduledCallID   INT NULL,
    [Status]            VARCHAR(100) NULL
);

CREATE TABLE dbo.scdCallTypes (
    CallTypeID    INT NULL,
    CallType      VARCHAR(100) NULL,
    Category      VARCHAR(100) NULL,
    [Description] VARCHAR(255) NULL
);

CREATE TABLE dbo.scdContractCodes (
    ContractCodeID   INT NULL,
    ContractCode     VARCHAR(100) NULL,
    [Description]    VARCHAR(255) NULL
);

CREATE TABLE dbo.scdContractDetails (
    ContractDetailID   INT NULL,
    ContractID         INT NULL,
    [Description]      VARCHAR(255) NULL,
    DetailInstance     INT NULL,
    EndDate            DATETIME NULL,
    EquipmentID        INT NULL,
    ItemID             INT NULL,
    LocationID         INT NULL,
    Quantity           DECIMAL(19,4) NULL,
    StartDate          DATETIME NULL
);

CREATE TABLE dbo.scdContractEquipments (
    ActualMeterClicks           DECIMAL(19,4) NULL,
    BaseAndOverageMeterClicks   DECIMAL(19,4) NULL,
    BaseMeterClicks             DECIMAL(19,4) NULL,
    ContractID                  INT NULL,
    ContractMajor               VARCHAR(100) NULL,
    ContractNumber              VARCHAR(100) NULL,
    Cost                        DECIMAL(19,4) NULL,
    CostLabor                   DECIMAL(19,4) NULL,
    CostOther                   DECIMAL(19,4) NULL,
    CostParts                   DECIMAL(19,4) NULL,
    CostSupplies                DECIMAL(19,4) NULL,
    CustomerID                  INT NULL,
    [Description]               VARCHAR(255) NULL,
    EquipmentID                 INT NULL,
    EquipmentNumber             VARCHAR(100) NULL,
    ItemID                      INT NULL,
    ItemNumber                  VARCHAR(100) NULL,
    LocationID                  INT NULL,
    Margin                      DECIMAL(19,4) NULL,
    MarginPercent               DECIMAL(19,4) NULL,
    OverageMeterClicks          DECIMAL(19,4) NULL,
    Quantity                    DECIMAL(19,4) NULL,
    Revenue                     DECIMAL(19,4) NULL,
    UnderageMeterClicks         DECIMAL(19,4) NULL
);

CREATE TABLE dbo.scdContracts (
    ContractID                  INT NULL,
    Accrual                     BIT NULL,
    Activated                   DATETIME NULL,
    Active                      BIT NULL,
    ActualMeterClicks           DECIMAL(19,4) NULL,
    BaseAccrualCycleID          INT NULL,
    BaseAccruedThruDate         DATETIME NULL,
    BaseAndOverageMeterClicks   DECIMAL(19,4) NULL,
    BaseArrears                 BIT NULL,
    BaseBilledThruDate          DATETIME NULL,
    BaseBillingCycle            VARCHAR(100) NULL,
    BaseBillingCycleID          INT NULL,
    BaseLastAccrualDate         DATETIME NULL,
    BaseLastBillingDate         DATETIME NULL,
    BaseMeterClicks             DECIMAL(19,4) NULL,
    BaseNextAccrualDate         DATETIME NULL,
    BaseNextBillingDate         DATETIME NULL,
    BaseRate                    DECIMAL(19,4) NULL,
    Bill                        BIT NULL,
    BillCodeID                  INT NULL,
    Billed                      BIT NULL,
    BillGroup                   VARCHAR(100) NULL,
    BillGroupDescription        VARCHAR(100) NULL,
    BillToID                    INT NULL,
    BranchID                    INT NULL,
    BSABillForServices          BIT NULL,
    ContractCodeID              INT NULL,
    ContractMajor               VARCHAR(100) NULL,
    ContractNumber              VARCHAR(100) NULL,
    Cost                        DECIMAL(19,4) NULL,
    CostLabor                   DECIMAL(19,4) NULL,
    CostOther                   DECIMAL(19,4) NULL,
    CostParts                   DECIMAL(19,4) NULL,
    CostSupplies                DECIMAL(19,4) NULL,
    CostSuppliesBW              DECIMAL(19,4) NULL,
    CostSuppliesColor           DECIMAL(19,4) NULL,
    CoveredCopies               DECIMAL(19,4) NULL,
    CreateDate                  DATETIME NULL,
    CreatorID                   INT NULL,
    CustomerID                  INT NULL,
    ExpDate                     DATETIME NULL,
    LastUpdate                  DATETIME NULL,
    Margin                      DECIMAL(19,4) NULL,
    MarginPercent               DECIMAL(19,4) NULL,
    MiscChargeAmount            DECIMAL(19,4) NULL,
    MiscChargeDeptID            INT NULL,
    MiscChargeDescription       VARCHAR(100) NULL,
    MiscChargeGLID              INT NULL,
    MiscChargeTaxFlag           BIT NULL,
    OverageBillingCycle         VARCHAR(100) NULL,
    OverageBillingCycleID       INT NULL,
    OverageLastBillingDate      DATETIME NULL,
    OverageMeterClicks          DECIMAL(19,4) NULL,
    OverageNextBillingDate      DATETIME NULL,
    Renewed                     BIT NULL,
    Revenue                     DECIMAL(19,4) NULL,
    SalesRepID                  INT NULL,
    StartDate                   DATETIME NULL,
    SumIndividualBaseRates      DECIMAL(19,4) NULL,
    TaxCodeID                   INT NULL,
    Terminated                  DATETIME NULL,
    TerminationCodeID           INT NULL,
    UnderageMeterClicks         DECIMAL(19,4) NULL,
    UnearnedBalance             DECIMAL(19,4) NULL
);

CREATE TABLE dbo.scdEquipmentCustomProperties (
    PropertyID    INT NULL,
    AttributeID   INT NULL,
    EquipmentID   INT NULL,
    TextVal       VARCHAR(255) NULL
);

CREATE TABLE dbo.scdEquipments (
    EquipmentID                 INT NULL,
    ActualMeterClicks           DECIMAL(19,4) NULL,
    BaseAndOverageMeterClicks   DECIMAL(19,4) NULL,
    BaseMeterClicks             DECIMAL(19,4) NULL,
    BillCodeID                  INT NULL,
    BillToID                    INT NULL,
    BinID                       INT NULL,
    BranchID                    INT NULL,
    Cost                        DECIMAL(19,4) NULL,
    CreateDate                  DATETIME NULL,
    CreatorID                   INT NULL,
    CustomerID                  INT NULL,
    EquipmentNumber             VARCHAR(100) NULL,
    InstallDate                 DATETIME NULL,
    ItemID                      INT NULL,
    LastUpdate                  DATETIME NULL,
    LeaseNumber                 VARCHAR(100) NULL,
    Location                    VARCHAR(100) NULL,
    LocationID                  INT NULL,
    Margin                      DECIMAL(19,4) NULL,
    MarginPercent               DECIMAL(19,4) NULL,
    ModelID                     INT NULL,
    OverageMeterClicks          DECIMAL(19,4) NULL,
    Revenue                     DECIMAL(19,4) NULL,
    SerialNumber                VARCHAR(100) NULL,
    TechnicianID                INT NULL,
    UnderageMeterClicks         DECIMAL(19,4) NULL
);

CREATE TABLE dbo.scdMachinesInFieldMetrics (
    AgeMonths_13_24    INT NULL,
    AgeMonths_1_12     INT NULL,
    AgeMonths_25_36    INT NULL,
    AgeMonths_37_48    INT NULL,
    AgeMonths_49_60    INT NULL,
    AgeMonths_60Plus   INT NULL,
    AgeMonths_NA       INT NULL,
    BranchID           INT NULL,
    CollectionDate     DATETIME NULL,
    ContractCodeID     INT NULL,
    CustomerID         INT NULL,
    DivisionID         INT NULL,
    MakeID             INT NULL,
    ModelCategoryID    INT NULL,
    ModelID            INT NULL,
    ProcessDate        DATETIME NULL
);

CREATE TABLE dbo.scdMIFMetrics (
    AgeMonths_13_24    INT NULL,
    AgeMonths_1_12     INT NULL,
    AgeMonths_25_36    INT NULL,
    AgeMonths_37_48    INT NULL,
    AgeMonths_49_60    INT NULL,
    AgeMonths_60Plus   INT NULL,
    AgeMonths_NA       INT NULL,
    BranchID           INT NULL,
    CollectionDate     DATETIME NULL,
    DivisionID         INT NULL,
    MakeID             INT NULL,
    ModelCategoryID    INT NULL,
    ModelID            INT NULL,
    ProcessDate        DATETIME NULL
);

CREATE TABLE dbo.scdServiceCallMetrics (
    CallID                 INT NULL,
    CallBackCallID         INT NULL,
    CallTypeCategory       VARCHAR(100) NULL,
    CallTypeID             INT NULL,
    CatChainOrdinal        INT NULL,
    CloseDate              DATETIME NULL,
    DeltaCatMeterBW        DECIMAL(19,4) NULL,
    DeltaCatMeterColor     DECIMAL(19,4) NULL,
    DeltaCatMeterOther     DECIMAL(19,4) NULL,
    DeltaCatMeterScanner   DECIMAL(19,4) NULL,
    DeltaCatMeterTotal     DECIMAL(19,4) NULL,
    DeltaMeterBW           DECIMAL(19,4) NULL,
    DeltaMeterColor        DECIMAL(19,4) NULL,
    DeltaMeterOther        DECIMAL(19,4) NULL,
    DeltaMeterScanner      DECIMAL(19,4) NULL,
    DeltaMeterTotal        DECIMAL(19,4) NULL,
    DownHours              DECIMAL(19,4) NULL,
    EQChainOrdinal         INT NULL,
    EquipmentID            INT NULL,
    FinalCatCallID         INT NULL,
    FinalEqCallID          INT NULL,
    FinalRCCallID          INT NULL,
    IncidentCloseDate      DATETIME NULL,
    InitialCatCallID       INT NULL,
    InitialEqCallID        INT NULL,
    InitialRCCallID        INT NULL,
    IsCallBack             BIT NULL,
    IsClosed               BIT NULL,
    IsRescheduledCall      BIT NULL,
    MeterBW                DECIMAL(19,4) NULL,
    MeterColor             DECIMAL(19,4) NULL,
    MeterOther             DECIMAL(19,4) NULL,
    MeterReadingDate       VARCHAR(10) NULL,
    MeterReadingGroupID    INT NULL,
    MeterScanner           DECIMAL(19,4) NULL,
    MeterTotal             DECIMAL(19,4) NULL,
    MeterTypesBW           VARCHAR(255) NULL,
    MeterTypesColor        VARCHAR(255) NULL,
    MeterTypesOther        VARCHAR(255) NULL,
    MeterTypesScanner      VARCHAR(255) NULL,
    MeterTypesTotal        VARCHAR(255) NULL,
    MetricCreated          DATETIME NULL,
    NextCatCallID          INT NULL,
    NextEqCallID           INT NULL,
    NextRCCallID           INT NULL,
    OpenDate               DATETIME NULL,
    PrevCatCallID          INT NULL,
    PrevEqCallID           INT NULL,
    PrevRCCallID           INT NULL,
    RCChainOrdinal         INT NULL,
    ServiceHourCodeID      INT NULL
);

CREATE TABLE dbo.scdTerminationCodes (
    TerminationCodeID   INT NULL,
    Active              BIT NULL,
    [Description]       VARCHAR(255) NULL,
    TerminationCode     VARCHAR(100) NULL
);

CREATE TABLE dbo.shdAgents (
    AgentID        INT NOT NULL PRIMARY KEY,
    Active         BIT NULL,
    AgentNumber    VARCHAR(100) NULL,
    BranchID       INT NULL,
    BurdenRate     DECIMAL(19,4) NULL,
    CreateDate     DATETIME NULL,
    CreatorID      INT NULL,
    FirstName      VARCHAR(100) NULL,
    IsManager      BIT NULL,
    IsSalesRep     BIT NULL,
    IsTechnician   BIT NULL,
    LastName       VARCHAR(100) NULL,
    LastUpdate     DATETIME NULL,
    ManagerID      INT NULL,
    PayRate        DECIMAL(19,4) NULL,
    PrefFullName   VARCHAR(100) NULL,
    UpdaterID      INT NULL,
    UserID         INT NULL
);

CREATE TABLE dbo.shdAttributes (
    AttributeID     INT NULL,
    AttributeName   VARCHAR(100) NULL
);

CREATE TABLE dbo.shdTaxAuthorities (
    TaxAuthorityID   INT NULL,
    Active           BIT NULL,
    [Description]    VARCHAR(255) NULL,
    TaxAuthority     VARCHAR(100) NULL
);

CREATE TABLE dbo.shdTaxCodes (
    TaxCodeID     INT NULL,
    Active        BIT NULL,
    [Description] VARCHAR(255) NULL,
    TaxCode       VARCHAR(100) NULL
);

CREATE TABLE dbo.shdTransactionTypes (
    TransactionTypeID   INT NULL,
    TransactionType     VARCHAR(100) NULL
);

-- The item merge disables and rebuilds this index by name.
CREATE UNIQUE INDEX UDX_icdItems_Item ON dbo.icdItems (Item);

-- The agent push switches this check off and on by name.
ALTER TABLE dbo.shdAgents ADD CONSTRAINT FK_shdAgents_ManagerID_shdAgents FOREIGN KEY (ManagerID) REFERENCES dbo.shdAgents (AgentID);

-- The one control row: SchemaVersion is read, DAVersion and LastGLTransDetailsDate are updated.
INSERT INTO dbo.aidControl (SchemaVersion) VALUES ('1');
GO

-- Down hours of a service call. The service hours of @ServiceHourCodeID are kept in
-- shdServiceHours, whose layout is the company's ShServiceHours; no file here shows it,
-- so the hours are counted on the clock from @OpenDate to @CloseDate.
CREATE FUNCTION dbo.fn_DA_ElapsedBusinessHours (@ServiceHourCodeID INT, @CloseDate DATETIME, @OpenDate DATETIME)
RETURNS TABLE
AS
RETURN ( SELECT DATEDIFF(MINUTE, @OpenDate, @CloseDate) / 60.0 AS Labor );
GO
