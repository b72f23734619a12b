using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace ReflectionStudio.Core.Utility
{
    /// <summary>
    /// Fills an Excel report from a template workbook (.xls, read and written with NPOI): the
    /// template sheet is copied into a new sheet, the cells are found through the workbook's
    /// defined names, and the workbook is saved under a new file name.
    /// </summary>
    public class ExcelAgent
    {
        public string Company;
        public string strExcelFile;
        private IWorkbook workbook;
        private ISheet newSheet;
        private string saveAsFile;

        public void Open(string excelFile)
        {
            using (FileStream fs = File.OpenRead(excelFile))
            {
                workbook = new HSSFWorkbook(fs);
            }
        }

        public void CreateNewSheet(string saveAs, string templateSheet, string newSheetName, string unused1, string unused2)
        {
            saveAsFile = saveAs;
            newSheet = workbook.CloneSheet(workbook.GetSheetIndex(templateSheet));
            workbook.SetSheetName(workbook.GetSheetIndex(newSheet), newSheetName);
        }

        /// <summary>
        /// Writes value into the cell of the new sheet at the address that the defined name refers
        /// to on the template sheet.
        /// </summary>
        public void SetCellValue(string name, string value, bool asText)
        {
            IName definedName = workbook.GetName(name);
            if (definedName == null)
            {
                throw new ArgumentException("The workbook has no defined name " + name);
            }
            CellReference reference = new CellReference(definedName.RefersToFormula);
            IRow row = newSheet.GetRow(reference.Row) ?? newSheet.CreateRow(reference.Row);
            ICell cell = row.GetCell(reference.Col) ?? row.CreateCell(reference.Col);
            cell.SetCellValue(value);
        }

        public void Save(string file)
        {
            using (FileStream fs = File.Create(file == "" ? saveAsFile : file))
            {
                workbook.Write(fs);
            }
        }

        public void Close()
        {
            workbook = null;
            newSheet = null;
        }
    }
}
