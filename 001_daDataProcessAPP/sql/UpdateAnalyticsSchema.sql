-- Run by the data process on the analytics database before each run. It adds what
-- InstallAnalyticsSchema.sql cannot: shdServiceHours takes the layout of the company's
-- ShServiceHours, because the data process copies that table into it with SELECT *.
IF OBJECT_ID('dbo.shdServiceHours', 'U') IS NULL
    SELECT * INTO dbo.shdServiceHours FROM [<eautomate>].dbo.ShServiceHours WHERE 1 = 0;
