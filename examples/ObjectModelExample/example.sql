-- The example's application objects in the Application Server stand-in (MariaDB, sql_mode=ORACLE):
-- orders with lines, the views the resources read and the package their DoNew/DoModify/DoRemove call.
-- Statements end with a line holding only "/". Made anew on every run of the example.
DROP TABLE IF EXISTS example_order_line_tab
/
DROP TABLE IF EXISTS example_order_tab
/
CREATE TABLE example_order_tab (
  order_no VARCHAR(20) PRIMARY KEY,
  description VARCHAR(200),
  customer VARCHAR(50),
  state VARCHAR(20),
  rowversion INT NOT NULL
)
/
CREATE TABLE example_order_line_tab (
  order_no VARCHAR(20) NOT NULL,
  line_no INT NOT NULL,
  part VARCHAR(50),
  PRIMARY KEY (order_no, line_no)
)
/
INSERT INTO example_order_tab VALUES ('O-1', 'Bolts and nuts', 'ACME', 'Released', 1)
/
INSERT INTO example_order_line_tab VALUES ('O-1', 1, 'BOLT-M8'), ('O-1', 2, 'NUT-M8')
/
CREATE OR REPLACE VIEW EXAMPLE_ORDER AS
  SELECT order_no AS ORDER_NO, description AS DESCRIPTION, customer AS CUSTOMER, state AS STATE,
         order_no AS OBJID, CAST(rowversion AS CHAR) AS OBJVERSION
  FROM example_order_tab
/
CREATE OR REPLACE VIEW EXAMPLE_ORDER_LINE AS
  SELECT order_no AS ORDER_NO, CAST(line_no AS CHAR) AS LINE_NO, part AS PART FROM example_order_line_tab
/
CREATE OR REPLACE PACKAGE example_order_api AS
  FUNCTION Get_Item(attr_ VARCHAR2, name_ VARCHAR2) RETURN VARCHAR2;
  PROCEDURE New__(info_ OUT VARCHAR2, objid_ OUT VARCHAR2, objversion_ OUT VARCHAR2, attr_ IN OUT VARCHAR2, action_ IN VARCHAR2);
  PROCEDURE Modify__(info_ OUT VARCHAR2, objid_ IN VARCHAR2, objversion_ IN OUT VARCHAR2, attr_ IN OUT VARCHAR2, action_ IN VARCHAR2);
  PROCEDURE Remove__(info_ OUT VARCHAR2, objid_ IN VARCHAR2, objversion_ IN VARCHAR2, action_ IN VARCHAR2);
END;
/
CREATE OR REPLACE PACKAGE BODY example_order_api AS
  -- The value of NAME in a Foundation attribute string (NAME chr(31) value chr(30) ...).
  FUNCTION Get_Item(attr_ VARCHAR2, name_ VARCHAR2) RETURN VARCHAR2 IS
    start_ INT;
  BEGIN
    start_ := INSTR(CHR(30) || attr_, CHR(30) || name_ || CHR(31));
    IF start_ = 0 THEN
      RETURN NULL;
    END IF;
    start_ := start_ + LENGTH(name_) + 1;
    RETURN SUBSTR(attr_, start_, LOCATE(CHR(30), attr_, start_) - start_);
  END;

  PROCEDURE New__(info_ OUT VARCHAR2, objid_ OUT VARCHAR2, objversion_ OUT VARCHAR2, attr_ IN OUT VARCHAR2, action_ IN VARCHAR2) IS
  BEGIN
    IF action_ = 'PREPARE' THEN
      attr_ := 'STATE' || CHR(31) || 'Planned' || CHR(30);
      info_ := '';
    ELSE
      INSERT INTO example_order_tab (order_no, description, customer, state, rowversion)
        VALUES (Get_Item(attr_, 'ORDER_NO'), Get_Item(attr_, 'DESCRIPTION'), Get_Item(attr_, 'CUSTOMER'), Get_Item(attr_, 'STATE'), 1);
      objid_ := Get_Item(attr_, 'ORDER_NO');
      objversion_ := '1';
      info_ := 'Order ' || objid_ || ' created';
    END IF;
  END;

  PROCEDURE Modify__(info_ OUT VARCHAR2, objid_ IN VARCHAR2, objversion_ IN OUT VARCHAR2, attr_ IN OUT VARCHAR2, action_ IN VARCHAR2) IS
  BEGIN
    UPDATE example_order_tab
      SET description = NVL(Get_Item(attr_, 'DESCRIPTION'), description),
          customer = NVL(Get_Item(attr_, 'CUSTOMER'), customer),
          rowversion = rowversion + 1
      WHERE order_no = objid_ AND rowversion = objversion_;
    IF SQL%ROWCOUNT = 0 THEN
      SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'The order has been changed or removed by another user.';
    END IF;
    objversion_ := objversion_ + 1;
    info_ := 'Order ' || objid_ || ' modified';
  END;

  PROCEDURE Remove__(info_ OUT VARCHAR2, objid_ IN VARCHAR2, objversion_ IN VARCHAR2, action_ IN VARCHAR2) IS
  BEGIN
    DELETE FROM example_order_tab WHERE order_no = objid_ AND rowversion = objversion_;
    IF SQL%ROWCOUNT = 0 THEN
      SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'The order has been changed or removed by another user.';
    END IF;
    DELETE FROM example_order_line_tab WHERE order_no = objid_;
    info_ := 'Order ' || objid_ || ' removed';
  END;
END;
/
