using System;
using System.Data;

/// <summary>
/// Shift allocation data, over the Timecheck database.
/// </summary>
public class ShiftAllocationEvendata
{
    public DataSet SelectEmployeeDetails(int Employee_Id)
    {
        return cls_Common.GettingDatasetUsingParameter("Proc_TA_SelectEmployeeDetails", "Employee_Id", Employee_Id);
    }
}
