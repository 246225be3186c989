using System;
using ClassOperateExcel;

namespace Example
{
    // Fills a template from a text file:
    //   Example template text output                 writes a new workbook (createExcelFile)
    //   Example template text output sheet testfile  writes the named sheet (createExcelFileNew)
    class Program
    {
        static int Main(string[] args)
        {
            ExcelTemplateWriter writer = new ExcelTemplateWriter();

            if (args.Length == 3)
                writer.createExcelFile(args[0], args[1], args[2]);
            else if (args.Length == 5)
                writer.createExcelFileNew(args[0], args[1], args[2], args[3], args[4]);
            else
            {
                Console.Error.WriteLine("usage: Example template text output [sheet testfile]");
                return 1;
            }

            Console.WriteLine("wrote " + args[2]);
            return 0;
        }
    }
}
