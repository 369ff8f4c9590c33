CREATE TABLE SPromoEx (SPromoID varchar(20), SPromoTypeID int, TakeEffectDate datetime, LapseDate datetime, Cancel bit, Posted bit);
CREATE TABLE SPromoExProp (SPromoID varchar(20), Name varchar(50), Value varchar(50));
CREATE TABLE SPromoExCustomer (SPromoID varchar(20), Customer_ID varchar(20));
CREATE TABLE SPromoExMonth (SPromoID varchar(20), Month int);
CREATE TABLE SPromoExDay (SPromoID varchar(20), Day int);
CREATE TABLE SPromoExWeek (SPromoID varchar(20), Week int);
CREATE TABLE SPromoExTime (SPromoID varchar(20), StartTime datetime, EndTime datetime);
CREATE TABLE SPromoExGoods (SPromoID varchar(20), Goods_No varchar(20));
CREATE TABLE SPromoExGoodsCondition (SPromoID varchar(20), GroupID int, FieldName varchar(50), Value varchar(50));
CREATE TABLE SPromoExSpType7 (SPromoID varchar(20), GroupID int, Goods_No varchar(20), IsDiscount bit, Discount decimal(9,4), UnitPrice decimal(18,4));
CREATE TABLE Goods (Goods_No varchar(20), Brand varchar(20), DpPrice decimal(18,4));
CREATE TABLE Customer (Customer_ID varchar(20));
GO
CREATE VIEW vGoodsDpPrice AS
SELECT c.Customer_ID, g.Goods_No, g.DpPrice DpPriceByRetail FROM Customer c CROSS JOIN Goods g;
