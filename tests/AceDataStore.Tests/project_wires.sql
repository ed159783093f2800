-- A wire connection as the from-to update writes it: relay CR1 pin A1 to terminal TB1:1 on drawing 1.
INSERT INTO WFRM2ALL (DWGIX1, DWGIX2, NAMHDL1, NAMHDL2, XTERMHDL1, XTERMHDL2, WLAY1, PIN1, PIN2, WIRENO)
  VALUES ('1', '1', 'h=1A0', 'h=4A0', 'h=1A1', 'h=4A0', 'RED_2.5', 'A1', '1', '101');
