using System;
using System.Text;
using UnityEngine;
using MTools;
namespace PropDatabase {
/*/////////////////////////////////////////////////////////////////////////////
    // PropDatabase
/////////////////////////////////////////////////////////////////////////////*/
public class PropDatabase {

//-- data types
public const byte PropDataType_int    = 0;
public const byte PropDataType_string = 1;
public const byte PropDataType_float  = 2;

//---------------------------------------
//  init
//---------------------------------------
public PropDatabase() {
}
/*/////////////////////////////////////////////////////////////////////////////
    // Loads a property file and returns the loaded table from that file
/////////////////////////////////////////////////////////////////////////////*/
public static PropTable LoadTableWithFileName(string name) {
    if(string.IsNullOrEmpty(name)) { return null; }
    PropParser parser   = new PropParser();
    // Construction performs the load and its result is not checked, so an unreadable file still
    // returns a table whose tableAlignment is null.
    PropTable tabel     = new PropTable(name, parser);
return tabel;
}

/*/////////////////////////////////////////////////////////////////////////////
    // Find the index of the entry keyed "row_col" in the "newTable"
    // Returns that index or -1 if not found
/////////////////////////////////////////////////////////////////////////////*/
public static int TableAlignment(PropTable newTable, string row_col) {
    if(string.IsNullOrEmpty(row_col) || newTable == null) { return -1; }
return newTable.tableAlignment.indexOfObjectWithKey(row_col);
}
}

public class PropTable {

public  byte[]      dataTypes;
public  MDictionary tableAlignment;

public PropTable(string inFilePath, PropParser parser){
    LoadTableDataFromFile(inFilePath, parser);
}

public PropTable() {}

public MArray Table() {
return tableAlignment.allValues();
}

public MArray TableColumn(int nIDX) {
    return (MArray)tableAlignment.allValues().objectAtIndex(nIDX);
}
public MArray TableColumn(string nIDX) {
    return (MArray)tableAlignment.objectWithKey(nIDX);
}
public int TableColumnID(string nIDX) {
    return tableAlignment.indexOfObjectWithKey(nIDX);
}

//-------------------------------------------
// LoadTableDataFromFile
//-------------------------------------------
public bool LoadTableDataFromFile(string inPathName, PropParser parser) {
    return parser.LoadPropDataFromFile(inPathName, this,1);
}


};
/*/////////////////////////////////////////////////////////////////////////////
    // read in a property Table, no save support
/////////////////////////////////////////////////////////////////////////////*/
public class PropParser {

    public PropParser() {
    }

    public bool LoadPropData(string inStringToParse, PropTable table, int inInstructionRow){
		if (inStringToParse == null) {
			Debug.Log ("inStringToParse == null");
			return false;
		}

        char[] delimeters = {'\n'};
		char[] delimeters2 = {'\t'}; //For tab separated values
        
        // Commas are stripped everywhere, including inside strings, so "1,000" parses as 1000.
        // Removing CR handles Windows line endings, and trimming trailing newlines avoids an empty
        // last row.
        inStringToParse = inStringToParse.Replace(",", string.Empty);
        inStringToParse = inStringToParse.Replace("\r", string.Empty).TrimEnd('\n');

		string[] lines = inStringToParse.Split(delimeters);
		// Needs at least inInstructionRow + 1 lines, or this index throws; lines before the
		// instruction row are ignored.
		string[] instructionSet = lines[inInstructionRow].Split(delimeters2);


        int line_splitCount = lines.Length;
        int instructionSplitCount = instructionSet.Length;
        
        byte[] dataTypes        = new byte  [instructionSplitCount];
        string[] dataKeys       = new string[instructionSplitCount];
        
        //-- grab data types 
        for (int i = 0; i < instructionSplitCount; i ++) {
            string tmpLine = instructionSet[i];
            // A cell's first letter picks the type, case-insensitively: s is string, f is float,
            // and anything else, including an empty cell, is int. The key starts at the third
            // character, so "s_name" gives a string column "name", and a cell of one or two
            // characters gives an empty key.
            char val       = tmpLine.Length > 0 ? tmpLine[0] : ' ';
            val = System.Char.ToLower(val); // fix for capitol issue

            if(val == 's') {
                dataTypes[i] = PropDatabase.PropDataType_string; // 1
            }
            else if(val == 'f') {
                dataTypes[i] = PropDatabase.PropDataType_float; // 2
            }
            else {
                dataTypes[i] = PropDatabase.PropDataType_int; // 0
            }
            dataKeys[i]  = tmpLine.Length >= 2 ? tmpLine.Substring(2, tmpLine.Length - 2) : string.Empty;
        }//--for
        
        //-- preset table data with row_count,
        int table_rows          = line_splitCount - (inInstructionRow + 1);
        
        //-- preset table data with column_count
        int table_cols          = instructionSplitCount;
        // Rows are the lines after the instruction row: 5 lines with row 1 give 5 - (1 + 1) = 3.
        MArray t_array          = new MArray(table_rows);
        string[] lineSplit = new string[] {string.Empty};
        
        for(int i = 0; i < table_rows; i++) {
            //-- preset table data with row, column 
            MObject[] new_row           = new MObject[instructionSplitCount];
            t_array.addObject(new_row);
            
            lineSplit = lines[i +(inInstructionRow+1)].Split(delimeters2);
            int lineData_length = lineSplit.Length;
            
            //-- parse each line into dataType
            for (int j = 0; j < table_cols; j ++) {
                // Every column gets an MObject even when the line is short. Missing trailing cells
                // stay unset, and extra cells beyond the column count are ignored.
                new_row[j]       = new MObject();
                //-- if j < columncount pull data, else fill with blank objects
                if(j < lineData_length) {
                    if(dataTypes[j] == PropDatabase.PropDataType_int) {
                        //-- assign int          
                        try { 
                            int val = 0;
                            // A failed parse leaves val at 0, so blank or non-numeric cells become
                            // 0; the float branch behaves the same way.
                            Int32.TryParse(lineSplit[j], out val );   
                            new_row[j].setValueAsInt(val);
                        }
                        catch { 
                        }
                    }
                    else if(dataTypes[j] == PropDatabase.PropDataType_float) {
                        //-- assign float          
                        try { 
                            float val = 0;
                            float.TryParse(lineSplit[j], out val );   
                            new_row[j].setValueAsFloat(val);
                        }
                        catch { 
                        }
                    }
                    else {
                        //-- assign string
                        new_row[j].setValueAsString(lineSplit[j]);
                    }
                }
            }//--for
        }//--tableRows
        // Keys and rows are assigned only after parsing finishes, so the table's contents are
        // replaced whole.
        table.tableAlignment   = new MDictionary(dataKeys, t_array);
        table.dataTypes        = dataTypes;
        return true;
    }//--LoadPropData
    
    public bool LoadPropDataFromFile(string inFilePath, PropTable table, int inInstructionRow){
        

        // Bytes come from a versioned tsv under Properties; without them the table is left
        // unloaded.
        byte[] tempBytes = ResourceUtils.GetVersionedFileBytes(inFilePath, "Properties", "tsv");

        if (tempBytes == null) {
            Debug.LogWarning("PropParser: Failed to load property file");
            return false;
        }
        
  
        string tempString ="";
        tempString = System.Text.Encoding.UTF8.GetString (tempBytes, 0, tempBytes.Length );
        
        // The parse result is ignored, so true only means the file bytes were found.
        this.LoadPropData(tempString, table, inInstructionRow);

        return true;
    }

}

}
