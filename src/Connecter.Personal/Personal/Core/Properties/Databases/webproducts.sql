-- Source of webproducts.dcdb (the webproducts_db resource): the tables WebProductsDatabaseContext maps
-- (004 Personal/DataAccess/WebProducts/EFWebProductsDatabaseModel.ssdl), at the version WebProductsUpdates
-- reaches (2: no DBSettings table), so a freshly extracted file gets no update. No rows.
-- Rebuild: sqlite3 webproducts.dcdb < webproducts.sql
CREATE TABLE [Products] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [Guid] nvarchar,
      [Name] nvarchar,
      [IDOnWeb] integer NOT NULL,
      [Link] nvarchar,
      [Market_ID] integer CONSTRAINT [FK_Market_Products] REFERENCES [Markets]([ID]) ON DELETE SET NULL,
      [Seller_ID] integer CONSTRAINT [FK_Seller_Products] REFERENCES [Sellers]([ID]) ON DELETE SET NULL);
CREATE TABLE [ProductFiles] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [FileName] nvarchar,
      [FileHash] nvarchar,
      [FileHashesHistory] nvarchar,
      [FileSize] integer NOT NULL,
      [Product_ID] integer NOT NULL CONSTRAINT [FK_Product_ProductFiles] REFERENCES [Products]([ID]) ON DELETE CASCADE,
      [DCResourcePackage_ID] integer CONSTRAINT [FK_DCResourcePackage_ProductFiles] REFERENCES [DCResourcePackages]([ID]) ON DELETE SET NULL);
CREATE TABLE [ProductPreviews] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [Guid] nvarchar,
      [Index] int NOT NULL,
      [Width] int NOT NULL,
      [Height] int NOT NULL,
      [LinkThumbnail] nvarchar,
      [LinkFullsize] nvarchar,
      [Product_ID] integer NOT NULL CONSTRAINT [FK_Product_ProductPreviews] REFERENCES [Products]([ID]) ON DELETE CASCADE);
CREATE TABLE [ProductAttributes] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [Attribute] int NOT NULL,
      [Value] nvarchar,
      [Product_ID] integer NOT NULL CONSTRAINT [FK_Product_ProductAttributes] REFERENCES [Products]([ID]) ON DELETE CASCADE);
CREATE TABLE [Markets] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [Name] nvarchar,
      [Website] nvarchar);
CREATE TABLE [Sellers] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [Name] nvarchar,
      [Website] nvarchar,
      [Market_ID] integer CONSTRAINT [FK_Market_Sellers] REFERENCES [Markets]([ID]) ON DELETE SET NULL);
CREATE TABLE [Users] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [Name] nvarchar,
      [OauthToken] nvarchar,
      [OauthTokenSecret] nvarchar,
      [IDOnWeb] integer NOT NULL,
      [Market_ID] integer CONSTRAINT [FK_Market_Users] REFERENCES [Markets]([ID]) ON DELETE SET NULL);
CREATE TABLE [Categories] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [Name] nvarchar,
      [Guid] nvarchar,
      [IDOnWeb] integer NOT NULL,
      [Parent_Guid] nvarchar,
      [Market_ID] integer CONSTRAINT [FK_Market_Categories] REFERENCES [Markets]([ID]) ON DELETE SET NULL,
      [Parent_ID] integer CONSTRAINT [FK_Category_Children] REFERENCES [Categories]([ID]) ON DELETE SET NULL);
CREATE TABLE [DCResourcePackages] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [IDOnWeb] integer NOT NULL,
      [Name] nvarchar,
      [Description] nvarchar,
      [Extensions] nvarchar);
CREATE TABLE [Products_UserItems] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [FullPath] nvarchar,
      [FullPathEnc] nvarchar,
      [FileHash] nvarchar,
      [Product_ID] integer NOT NULL CONSTRAINT [FK_Product_PhysicalFiles] REFERENCES [Products]([ID]) ON DELETE CASCADE,
      [ProductFile_ID] integer CONSTRAINT [FK_ProductFile_PhysicalMatch] REFERENCES [ProductFiles]([ID]) ON DELETE SET NULL);
CREATE TABLE [Products_DCResourcePackages] (
      [Product_ID] integer NOT NULL CONSTRAINT [FK_Product_DCResourcePackages] REFERENCES [Products]([ID]) ON DELETE CASCADE,
      [DCResourcePackage_ID] integer NOT NULL CONSTRAINT [FK_DCResourcePackage_Products_DCResourcePackages] REFERENCES [DCResourcePackages]([ID]) ON DELETE CASCADE,
      [DCResourcePackageSize] nvarchar,
      PRIMARY KEY ([Product_ID], [DCResourcePackage_ID]));
CREATE TABLE [Products_Users] (
      [Product_ID] integer NOT NULL CONSTRAINT [FK_Products_Users_Products] REFERENCES [Products]([ID]) ON DELETE CASCADE,
      [User_ID] integer NOT NULL CONSTRAINT [FK_Products_Users_Users] REFERENCES [Users]([ID]) ON DELETE CASCADE,
      PRIMARY KEY ([Product_ID], [User_ID]));
CREATE TABLE [Products_Categories] (
      [Product_ID] integer NOT NULL CONSTRAINT [FK_Products_Categories_Products] REFERENCES [Products]([ID]) ON DELETE CASCADE,
      [Category_ID] integer NOT NULL CONSTRAINT [FK_Products_Categories_Categories] REFERENCES [Categories]([ID]) ON DELETE CASCADE,
      PRIMARY KEY ([Product_ID], [Category_ID]));
PRAGMA user_version = 2;
