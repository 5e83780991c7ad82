-- Saves the dealer connection settings read by Co_GetVendorConnectorAuth, with the user
-- who saved them. There is one set of settings.
CREATE PROCEDURE dbo.Co_SetVendorConnectorAuth
    @UserID     VARCHAR(100),
    @URL        VARCHAR(1000),
    @AuthToken  VARCHAR(1000),
    @PassKey    VARCHAR(1000)
AS
    DELETE FROM dbo.CoVendorConnectorAuth;

    INSERT INTO dbo.CoVendorConnectorAuth (URL, AuthToken, PassKey, UserID)
    VALUES (@URL, @AuthToken, @PassKey, @UserID);
GO
