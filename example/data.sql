INSERT INTO Goods VALUES ('G001', 'A', 100);
INSERT INTO Goods VALUES ('G002', 'B', 59.9);
INSERT INTO Goods VALUES ('G003', 'C', 80);
INSERT INTO Goods VALUES ('G009', 'Z', 50);
INSERT INTO Customer VALUES ('C001');

-- SP01: G001 at a fixed price of 88.
INSERT INTO SPromoEx VALUES ('SP01', 7, '2026-01-01', '2099-12-31', 0, 1);
INSERT INTO SPromoExCustomer VALUES ('SP01', 'C001');
INSERT INTO SPromoExGoodsCondition VALUES ('SP01', 1, 'Goods_No', 'G001');
INSERT INTO SPromoExSpType7 VALUES ('SP01', 1, 'G001', 0, NULL, 88);

-- SP02: brand B at 85% of the tag price, rounded to 1 digit.
INSERT INTO SPromoEx VALUES ('SP02', 7, '2026-01-01', '2099-12-31', 0, 1);
INSERT INTO SPromoExCustomer VALUES ('SP02', 'C001');
INSERT INTO SPromoExProp VALUES ('SP02', 'retailPrice', '1');
INSERT INTO SPromoExGoodsCondition VALUES ('SP02', 1, 'Brand', 'B');
INSERT INTO SPromoExSpType7 VALUES ('SP02', 1, '', 1, 0.85, NULL);

-- SP03: brand C at 70 on Saturdays and Sundays.
INSERT INTO SPromoEx VALUES ('SP03', 7, '2026-01-01', '2099-12-31', 0, 1);
INSERT INTO SPromoExCustomer VALUES ('SP03', 'C001');
INSERT INTO SPromoExWeek VALUES ('SP03', 6);
INSERT INTO SPromoExWeek VALUES ('SP03', 7);
INSERT INTO SPromoExGoodsCondition VALUES ('SP03', 1, 'Brand', 'C');
INSERT INTO SPromoExSpType7 VALUES ('SP03', 1, '', 0, NULL, 70);
