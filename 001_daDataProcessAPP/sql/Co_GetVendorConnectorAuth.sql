-- The dealer connection settings in the company database. Co_SetVendorConnectorAuth.sql runs
-- right after this script and keeps them in the table below.
IF OBJECT_ID('dbo.CoVendorConnectorAuth', 'U') IS NULL
    CREATE TABLE dbo.CoVendorConnectorAuth (
        URL         VARCHAR(1000) NULL,
        AuthToken   VARCHAR(1000) NULL,
        PassKey     VARCHAR(1000) NULL,
        UserID      VARCHAR(100)  NULL
    );
GO

-- Returns URL, token and password, in that order; no row until the settings are saved.
CREATE PROCEDURE dbo.Co_GetVendorConnectorAuth
AS
    SELECT URL, AuthToken, PassKey
    FROM   dbo.CoVendorConnectorAuth;
GO
