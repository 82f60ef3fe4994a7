using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public partial class CrplCore
{
    private void ProcessCommands(bool start, bool final, bool gameLoaded, bool paused = false)
    {
        if (paused && !this.operateWhilePaused)
        {
            return;
        }
        this.bypassDelay = false;
        if (start)
        {
            if (this.funcTable.ContainsKey("AWAKE"))
            {
                this.bypassDelay = true;
                this.bypassDelaycci = this.currentCommandIndex;
                this.currentCommandIndex = this.funcTable["AWAKE"] + 1;
            }
            else
            {
                return;
            }
        }
        if (final)
        {
            if (this.funcTable.ContainsKey("DESTROYED"))
            {
                this.currentDelayCount = 0;
                this.delay = 0;
                this.currentCommandIndex = this.funcTable["DESTROYED"] + 1;
            }
            else
            {
                return;
            }
        }
        if (gameLoaded)
        {
            if (this.funcTable.ContainsKey("GAMELOADED"))
            {
                this.bypassDelay = true;
                this.bypassDelaycci = this.currentCommandIndex;
                this.currentCommandIndex = this.funcTable["GAMELOADED"] + 1;
            }
            else
            {
                return;
            }
        }
        if (this.infoMessageResult != -1 && this.funcTable.ContainsKey("SHOWMESSAGEDIALOGCALLBACK"))
        {
            this.currentCommandIndex = this.funcTable["SHOWMESSAGEDIALOGCALLBACK"] + 1;
            this.stack.Push(new CrplCore.Data(this.infoMessageResult));
            this.infoMessageResult = -1;
        }
        if (GameSpace.instance.userCancelAction && this.funcTable.ContainsKey("USERCANCELACTION"))
        {
            this.currentCommandIndex = this.funcTable["USERCANCELACTION"] + 1;
        }
        for (int i = 0; i < this.timers.Length; i++)
        {
            if (this.timers[i] > 0)
            {
                this.timers[i]--;
            }
        }
        if (this.movementQueue.Count > 0)
        {
            CrplCore.Movement movement = this.movementQueue.First.Value;
            if (movement.suspendCount > 0)
            {
                movement.suspendCount--;
                this.movementQueue.RemoveFirst();
                this.movementQueue.AddFirst(movement);
            }
            else
            {
                float dx = GameSpace.instance.GetWorldX(movement.targetGSX) - this.baseUnit.coordX;
                float dy = GameSpace.instance.GetWorldY(movement.targetGSY) - this.baseUnit.coordY;
                float distance = Mathf.Sqrt(dx * dx + dy * dy);
                if (distance <= movement.speed)
                {
                    this.baseUnit.coords = new Vector3(GameSpace.instance.GetWorldX(movement.targetGSX), GameSpace.instance.GetWorldY(movement.targetGSY), this.baseUnit.coordZ);
                    this.movementQueue.RemoveFirst();
                }
                else
                {
                    this.baseUnit.coords = new Vector3(this.baseUnit.coordX + dx / distance * movement.speed, this.baseUnit.coordY + dy / distance * movement.speed, this.baseUnit.coordZ);
                }
            }
        }
        if (!this.bypassDelay && this.currentDelayCount < this.delay)
        {
            this.currentDelayCount++;
        }
        else
        {
            if (!this.bypassDelay && this.delay > 0)
            {
                this.delay = 0;
                this.currentDelayCount = 0;
            }
            if (this.currentCommandIndex >= this.commands.Count)
            {
                this.currentCommandIndex = 0;
            }
            int executedCount = 0;
            while (this.commands.Count > 0 && executedCount < MAX_COMMANDS)
            {
                executedCount++;
                CrplCore.Command command = this.commands[this.currentCommandIndex];
                switch (command.statement)
                {
                    case CrplCore.STATEMENT.EOS:
                        if (this.callStack.Count != 0)
                        {
                            this.currentCommandIndex = this.callStack.Pop();
                        }
                        break;
                    case CrplCore.STATEMENT.PUSH:
                        this.stack.Push(command.data);
                        break;
                    case CrplCore.STATEMENT.REFREAD:
                        {
                            string varName = this.GetStringFromStack();
                            if (this.heap.ContainsKey(varName))
                            {
                                this.stack.Push(this.heap[varName]);
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.REFWRITE:
                        {
                            if (this.stack.Count > 1)
                            {
                                string varName = this.GetStringFromStack();
                                this.heap[varName] = this.stack.Pop();
                                break;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.REFEXISTS:
                        this.stack.Push(new CrplCore.Data(this.heap.ContainsKey(this.GetStringFromStack()) ? 1 : 0));
                        break;
                    case CrplCore.STATEMENT.REFDELETE:
                        this.heap.Remove(this.GetStringFromStack());
                        break;
                    case CrplCore.STATEMENT.READ:
                        {
                            string varName = command.data.GetString();
                            if (this.heap.ContainsKey(varName))
                            {
                                this.stack.Push(this.heap[varName]);
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.WRITE:
                        {
                            if (this.stack.Count > 0)
                            {
                                string varName = command.data.GetString();
                                this.heap[varName] = this.stack.Pop();
                                break;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.EXISTS:
                        this.stack.Push(new CrplCore.Data(this.heap.ContainsKey(command.data.GetString()) ? 1 : 0));
                        break;
                    case CrplCore.STATEMENT.DELETE:
                        this.heap.Remove(command.data.GetString());
                        break;
                    case CrplCore.STATEMENT.CLEARLOCALS:
                        this.heap.Clear();
                        break;
                    case CrplCore.STATEMENT.NOTPERSIST:
                        {
                            string varName = this.GetStringFromStack();
                            this.notPersist.Add(varName);
                            break;
                        }
                    case CrplCore.STATEMENT.PERSISTCORE:
                        {
                            int persist = this.GetIntFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit != null)
                            {
                                unit.doNotPersist = (persist == 0);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.IF:
                        if (this.GetIntFromStack() == 0)
                        {
                            this.currentCommandIndex = command.data.GetInt();
                        }
                        break;
                    case CrplCore.STATEMENT.ELSE:
                        this.currentCommandIndex = command.data.GetInt();
                        break;
                    case CrplCore.STATEMENT.ENDIF:
                        break;
                    case CrplCore.STATEMENT.WHILE:
                        this.whileStack.Push(new CrplCore.Data(this.currentCommandIndex));
                        break;
                    case CrplCore.STATEMENT.REPEAT:
                        if (this.GetIntFromStack() == 0)
                        {
                            this.whileStack.Pop();
                            this.currentCommandIndex = command.data.GetInt();
                        }
                        else
                        {
                        }
                        break;
                    case CrplCore.STATEMENT.ENDWHILE:
                        {
                            CrplCore.Data whileIndex = this.whileStack.Peek();
                            this.currentCommandIndex = whileIndex.GetInt();
                            break;
                        }
                    case CrplCore.STATEMENT.BREAK:
                        this.currentCommandIndex = command.data.GetInt();
                        if (this.currentCommandIndex < this.commands.Count)
                        {
                            if (this.commands[this.currentCommandIndex].statement == CrplCore.STATEMENT.ENDWHILE)
                            {
                                this.whileStack.Pop();
                            }
                            else if (this.commands[this.currentCommandIndex].statement == CrplCore.STATEMENT.LOOP)
                            {
                                this.loopStack.Pop();
                                this.loopStack.Pop();
                                this.loopStack.Pop();
                            }
                        }
                        break;
                    case CrplCore.STATEMENT.DO:
                        {
                            int startValue = this.GetIntFromStack();
                            int limit = this.GetIntFromStack();
                            if (startValue >= limit)
                            {
                                this.currentCommandIndex = command.data.GetInt();
                            }
                            else
                            {
                                this.loopStack.Push(new CrplCore.Data(this.currentCommandIndex));
                                this.loopStack.Push(new CrplCore.Data(limit));
                                this.loopStack.Push(new CrplCore.Data(startValue));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.LOOP:
                        {
                            CrplCore.Data index = this.loopStack.Pop();
                            CrplCore.Data limit = this.loopStack.Pop();
                            CrplCore.Data doIndex = this.loopStack.Pop();
                            if (index.GetInt() + 1 >= limit.GetInt())
                            {
                            }
                            else
                            {
                                this.loopStack.Push(doIndex);
                                this.loopStack.Push(limit);
                                this.loopStack.Push(new CrplCore.Data(index.GetInt() + 1));
                                this.currentCommandIndex = doIndex.GetInt();
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.I:
                        this.stack.Push(this.loopStack.Peek());
                        break;
                    case CrplCore.STATEMENT.J:
                        {
                            CrplCore.Data innerIndex = this.loopStack.Pop();
                            CrplCore.Data innerLimit = this.loopStack.Pop();
                            CrplCore.Data innerDoIndex = this.loopStack.Pop();
                            this.stack.Push(this.loopStack.Peek());
                            this.loopStack.Push(innerDoIndex);
                            this.loopStack.Push(innerLimit);
                            this.loopStack.Push(innerIndex);
                            break;
                        }
                    case CrplCore.STATEMENT.K:
                        {
                            CrplCore.Data innerIndex = this.loopStack.Pop();
                            CrplCore.Data innerLimit = this.loopStack.Pop();
                            CrplCore.Data innerDoIndex = this.loopStack.Pop();
                            CrplCore.Data middleIndex = this.loopStack.Pop();
                            CrplCore.Data middleLimit = this.loopStack.Pop();
                            CrplCore.Data middleDoIndex = this.loopStack.Pop();
                            this.stack.Push(this.loopStack.Peek());
                            this.loopStack.Push(middleDoIndex);
                            this.loopStack.Push(middleLimit);
                            this.loopStack.Push(middleIndex);
                            this.loopStack.Push(innerDoIndex);
                            this.loopStack.Push(innerLimit);
                            this.loopStack.Push(innerIndex);
                            break;
                        }
                    case CrplCore.STATEMENT.ONCE:
                        if (this.onceArray != null && this.onceArray[this.currentCommandIndex] == 0)
                        {
                            this.onceArray[this.currentCommandIndex]++;
                        }
                        else
                        {
                            this.currentCommandIndex = command.data.GetInt();
                        }
                        break;
                    case CrplCore.STATEMENT.ENDONCE:
                        break;
                    case CrplCore.STATEMENT.INVOCATIONCOUNT:
                        this.stack.Push(new CrplCore.Data(this.invocationCount));
                        break;
                    case CrplCore.STATEMENT.DUP:
                        if (this.stack.Count > 0)
                        {
                            this.stack.Push(this.stack.Peek());
                        }
                        break;
                    case CrplCore.STATEMENT.DUP2:
                        if (this.stack.Count > 1)
                        {
                            CrplCore.Data top = this.stack.Pop();
                            CrplCore.Data second = this.stack.Pop();
                            this.stack.Push(second);
                            this.stack.Push(top);
                            this.stack.Push(second);
                            this.stack.Push(top);
                        }
                        break;
                    case CrplCore.STATEMENT.SWAP:
                        if (this.stack.Count > 1)
                        {
                            CrplCore.Data top = this.stack.Pop();
                            CrplCore.Data second = this.stack.Pop();
                            this.stack.Push(top);
                            this.stack.Push(second);
                        }
                        break;
                    case CrplCore.STATEMENT.POP:
                        if (this.stack.Count > 0)
                        {
                            this.stack.Pop();
                        }
                        break;
                    case CrplCore.STATEMENT.CLEARSTACK:
                        this.stack.Clear();
                        break;
                    case CrplCore.STATEMENT.STACKSIZE:
                        this.stack.Push(new CrplCore.Data(this.stack.Count));
                        break;
                    case CrplCore.STATEMENT.ASINT:
                        if (this.stack.Count > 0)
                        {
                            CrplCore.Data value = this.stack.Pop();
                            int intValue = value.GetInt();
                            this.stack.Push(new CrplCore.Data(intValue));
                        }
                        break;
                    case CrplCore.STATEMENT.ASFLOAT:
                        if (this.stack.Count > 0)
                        {
                            CrplCore.Data value = this.stack.Pop();
                            float floatValue = value.GetFloat();
                            this.stack.Push(new CrplCore.Data(floatValue));
                        }
                        break;
                    case CrplCore.STATEMENT.GT:
                        this.Compare(CrplCore.STATEMENT.GT);
                        break;
                    case CrplCore.STATEMENT.GTE:
                        this.Compare(CrplCore.STATEMENT.GTE);
                        break;
                    case CrplCore.STATEMENT.LT:
                        this.Compare(CrplCore.STATEMENT.LT);
                        break;
                    case CrplCore.STATEMENT.LTE:
                        this.Compare(CrplCore.STATEMENT.LTE);
                        break;
                    case CrplCore.STATEMENT.EQ:
                        this.Compare(CrplCore.STATEMENT.EQ);
                        break;
                    case CrplCore.STATEMENT.NEQ:
                        this.Compare(CrplCore.STATEMENT.NEQ);
                        break;
                    case CrplCore.STATEMENT.ADD:
                        this.Math(CrplCore.STATEMENT.ADD);
                        break;
                    case CrplCore.STATEMENT.SUB:
                        this.Math(CrplCore.STATEMENT.SUB);
                        break;
                    case CrplCore.STATEMENT.MUL:
                        this.Math(CrplCore.STATEMENT.MUL);
                        break;
                    case CrplCore.STATEMENT.DIV:
                        this.Math(CrplCore.STATEMENT.DIV);
                        break;
                    case CrplCore.STATEMENT.MOD:
                        this.Math(CrplCore.STATEMENT.MOD);
                        break;
                    case CrplCore.STATEMENT.ABS:
                        if (this.stack.Count > 0)
                        {
                            CrplCore.Data value = this.stack.Pop();
                            if (value.GetType() == CrplCore.Data.TYPE.FLOAT)
                            {
                                this.stack.Push(new CrplCore.Data(Mathf.Abs(value.GetFloat())));
                            }
                            else if (value.GetType() == CrplCore.Data.TYPE.INT)
                            {
                                int intValue = value.GetInt();
                                if (intValue < 0)
                                {
                                    intValue = -intValue;
                                }
                                this.stack.Push(new CrplCore.Data(intValue));
                            }
                            else
                            {
                                this.stack.Push(value);
                            }
                        }
                        break;
                    case CrplCore.STATEMENT.ROUND:
                        if (this.stack.Count > 1)
                        {
                            int digits = this.GetIntFromStack();
                            if (digits < 0)
                            {
                                digits = 0;
                            }
                            float value = this.GetFloatFromStack();
                            float rounded = (float)System.Math.Round((double)value, digits);
                            this.stack.Push(new CrplCore.Data(rounded));
                        }
                        break;
                    case CrplCore.STATEMENT.NEG:
                        if (this.stack.Count > 0)
                        {
                            CrplCore.Data value = this.stack.Pop();
                            if (value.GetType() == CrplCore.Data.TYPE.FLOAT)
                            {
                                this.stack.Push(new CrplCore.Data(-value.GetFloat()));
                            }
                            else if (value.GetType() == CrplCore.Data.TYPE.INT)
                            {
                                int intValue = value.GetInt();
                                this.stack.Push(new CrplCore.Data(-intValue));
                            }
                            else
                            {
                                this.stack.Push(value);
                            }
                        }
                        break;
                    case CrplCore.STATEMENT.SIN:
                        this.stack.Push(new CrplCore.Data(Mathf.Sin(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.COS:
                        this.stack.Push(new CrplCore.Data(Mathf.Cos(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.TAN:
                        this.stack.Push(new CrplCore.Data(Mathf.Tan(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.ASIN:
                        this.stack.Push(new CrplCore.Data(Mathf.Asin(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.ACOS:
                        this.stack.Push(new CrplCore.Data(Mathf.Acos(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.ATAN:
                        this.stack.Push(new CrplCore.Data(Mathf.Atan(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.ATAN2:
                        {
                            float x = this.GetFloatFromStack();
                            float y = this.GetFloatFromStack();
                            this.stack.Push(new CrplCore.Data(Mathf.Atan2(y, x)));
                            break;
                        }
                    case CrplCore.STATEMENT.PI:
                        this.stack.Push(new CrplCore.Data(3.14159274f));
                        break;
                    case CrplCore.STATEMENT.E:
                        this.stack.Push(new CrplCore.Data(2.71828175f));
                        break;
                    case CrplCore.STATEMENT.POW:
                        {
                            float exponent = this.GetFloatFromStack();
                            float value = this.GetFloatFromStack();
                            this.stack.Push(new CrplCore.Data(Mathf.Pow(value, exponent)));
                            break;
                        }
                    case CrplCore.STATEMENT.SQRT:
                        this.stack.Push(new CrplCore.Data(Mathf.Sqrt(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.LOG:
                        {
                            float logBase = this.GetFloatFromStack();
                            float value = this.GetFloatFromStack();
                            this.stack.Push(new CrplCore.Data(Mathf.Log(value, logBase)));
                            break;
                        }
                    case CrplCore.STATEMENT.LN:
                        this.stack.Push(new CrplCore.Data(Mathf.Log(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.LOG10:
                        this.stack.Push(new CrplCore.Data(Mathf.Log10(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.MIN:
                        {
                            float right = this.GetFloatFromStack();
                            float left = this.GetFloatFromStack();
                            this.stack.Push(new CrplCore.Data(Mathf.Min(left, right)));
                            break;
                        }
                    case CrplCore.STATEMENT.MAX:
                        {
                            float right = this.GetFloatFromStack();
                            float left = this.GetFloatFromStack();
                            this.stack.Push(new CrplCore.Data(Mathf.Max(left, right)));
                            break;
                        }
                    case CrplCore.STATEMENT.FLOOR:
                        this.stack.Push(new CrplCore.Data(Mathf.Floor(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.CEIL:
                        this.stack.Push(new CrplCore.Data(Mathf.Ceil(this.GetFloatFromStack())));
                        break;
                    case CrplCore.STATEMENT.APPROXIMATELY:
                        {
                            float right = this.GetFloatFromStack();
                            float left = this.GetFloatFromStack();
                            this.stack.Push(new CrplCore.Data(Mathf.Approximately(left, right) ? 1 : 0));
                            break;
                        }
                    case CrplCore.STATEMENT.AND:
                        {
                            int right = this.GetIntFromStack();
                            int left = this.GetIntFromStack();
                            if (left != 0 && right != 0)
                            {
                                this.stack.Push(new CrplCore.Data(1));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.OR:
                        {
                            int right = this.GetIntFromStack();
                            int left = this.GetIntFromStack();
                            if (left != 0 || right != 0)
                            {
                                this.stack.Push(new CrplCore.Data(1));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.XOR:
                        {
                            int right = this.GetIntFromStack();
                            int left = this.GetIntFromStack();
                            if ((left != 0 || right != 0) && (left == 0 || right == 0))
                            {
                                this.stack.Push(new CrplCore.Data(1));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.NOT:
                        if (this.GetIntFromStack() == 0)
                        {
                            this.stack.Push(new CrplCore.Data(1));
                        }
                        else
                        {
                            this.stack.Push(new CrplCore.Data(0));
                        }
                        break;
                    case CrplCore.STATEMENT.TRUE:
                        this.stack.Push(new CrplCore.Data(1));
                        break;
                    case CrplCore.STATEMENT.FALSE:
                        this.stack.Push(new CrplCore.Data(0));
                        break;
                    case CrplCore.STATEMENT.CREATELIST:
                        this.stack.Push(new CrplCore.Data(new List<CrplCore.Data>()));
                        break;
                    case CrplCore.STATEMENT.CREATELISTSTARTINGSIZE:
                        {
                            int size = this.GetIntFromStack();
                            List<CrplCore.Data> list = new List<CrplCore.Data>();
                            for (int k = 0; k < size; k++)
                            {
                                list.Add(new CrplCore.Data());
                            }
                            this.stack.Push(new CrplCore.Data(list));
                            break;
                        }
                    case CrplCore.STATEMENT.GETLISTELEMENT:
                        {
                            int index = this.GetIntFromStack();
                            List<CrplCore.Data> list = this.GetListFromStack();
                            if (index >= 0 && index < list.Count)
                            {
                                this.stack.Push(list[index]);
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETLISTELEMENT:
                        {
                            CrplCore.Data value;
                            if (this.stack.Count > 0)
                            {
                                value = this.stack.Pop();
                            }
                            else
                            {
                                value = new CrplCore.Data(0);
                            }
                            int index = this.GetIntFromStack();
                            List<CrplCore.Data> list = this.GetListFromStack();
                            if (index >= 0 && index < list.Count)
                            {
                                list[index] = value;
                            }
                            else if (index == list.Count)
                            {
                                list.Add(value);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.APPENDTOLIST:
                        {
                            CrplCore.Data value;
                            if (this.stack.Count > 0)
                            {
                                value = this.stack.Pop();
                            }
                            else
                            {
                                value = new CrplCore.Data(0);
                            }
                            List<CrplCore.Data> list = this.GetListFromStack();
                            list.Add(value);
                            break;
                        }
                    case CrplCore.STATEMENT.PREPENDTOLIST:
                        {
                            CrplCore.Data value;
                            if (this.stack.Count > 0)
                            {
                                value = this.stack.Pop();
                            }
                            else
                            {
                                value = new CrplCore.Data(0);
                            }
                            List<CrplCore.Data> list = this.GetListFromStack();
                            list.Insert(0, value);
                            break;
                        }
                    case CrplCore.STATEMENT.APPENDSTACKTOLIST:
                        {
                            List<CrplCore.Data> list = this.GetListFromStack();
                            while (this.stack.Count > 0)
                            {
                                CrplCore.Data value = this.stack.Pop();
                                list.Add(value);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.PREPENDSTACKTOLIST:
                        {
                            List<CrplCore.Data> list = this.GetListFromStack();
                            while (this.stack.Count > 0)
                            {
                                CrplCore.Data value = this.stack.Pop();
                                list.Insert(0, value);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.INSERTLISTELEMENT:
                        {
                            CrplCore.Data value;
                            if (this.stack.Count > 0)
                            {
                                value = this.stack.Pop();
                            }
                            else
                            {
                                value = new CrplCore.Data(0);
                            }
                            int index = this.GetIntFromStack();
                            List<CrplCore.Data> list = this.GetListFromStack();
                            if (index >= 0 && index <= list.Count)
                            {
                                list.Insert(index, value);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.REMOVELISTELEMENT:
                        {
                            int index = this.GetIntFromStack();
                            List<CrplCore.Data> list = this.GetListFromStack();
                            if (index >= 0 && index < list.Count)
                            {
                                list.RemoveAt(index);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETLISTCOUNT:
                        {
                            List<CrplCore.Data> list = this.GetListFromStack();
                            this.stack.Push(new CrplCore.Data(list.Count));
                            break;
                        }
                    case CrplCore.STATEMENT.COPYLIST:
                        {
                            List<CrplCore.Data> list = this.GetListFromStack();
                            List<CrplCore.Data> copy = new List<CrplCore.Data>(list);
                            this.stack.Push(new CrplCore.Data(copy));
                            break;
                        }
                    case CrplCore.STATEMENT.DEEPCOPYLIST:
                        {
                            List<CrplCore.Data> list = this.GetListFromStack();
                            this.stack.Push(new CrplCore.Data(this.DeepCopyList(list)));
                            break;
                        }
                    case CrplCore.STATEMENT.GETKEY:
                        {
                            string keyName = this.GetStringFromStack();
                            try
                            {
                                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), keyName, true);
                                this.stack.Push(new CrplCore.Data(Input.GetKey(key) ? 1 : 0));
                            }
                            catch (Exception)
                            {
                                this.traceQueue.Enqueue("WARNING: GetKey on illegal value: " + keyName + " at line " + command.lineNumber);
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETKEYDOWN:
                        {
                            string keyName = this.GetStringFromStack();
                            try
                            {
                                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), keyName, true);
                                if (GameSpace.instance.speedFrame)
                                {
                                    this.stack.Push(new CrplCore.Data(0));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data(Input.GetKeyDown(key) ? 1 : 0));
                                }
                            }
                            catch (Exception)
                            {
                                this.traceQueue.Enqueue("WARNING: GetKeyDown on illegal value: " + keyName + " at line " + command.lineNumber);
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETKEYUP:
                        {
                            string keyName = this.GetStringFromStack();
                            try
                            {
                                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), keyName, true);
                                if (GameSpace.instance.speedFrame)
                                {
                                    this.stack.Push(new CrplCore.Data(0));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data(Input.GetKeyUp(key) ? 1 : 0));
                                }
                            }
                            catch (Exception)
                            {
                                this.traceQueue.Enqueue("WARNING: GetKeyUp on illegal value: " + keyName + " at line " + command.lineNumber);
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETMOUSEBUTTON:
                        {
                            int button = this.GetIntFromStack();
                            this.stack.Push(new CrplCore.Data((UICamera.hoveredObject == null && Input.GetMouseButton(button)) ? 1 : 0));
                            break;
                        }
                    case CrplCore.STATEMENT.GETMOUSEBUTTONDOWN:
                        {
                            int button = this.GetIntFromStack();
                            if (GameSpace.instance.speedFrame)
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data((UICamera.hoveredObject == null && Input.GetMouseButtonDown(button)) ? 1 : 0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETMOUSEBUTTONUP:
                        {
                            int button = this.GetIntFromStack();
                            if (GameSpace.instance.speedFrame)
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(Input.GetMouseButtonUp(button) ? 1 : 0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETMOUSESCREENPOSITION:
                        this.stack.Push(new CrplCore.Data(Input.mousePosition.x / (float)Screen.width));
                        this.stack.Push(new CrplCore.Data(Input.mousePosition.y / (float)Screen.height));
                        break;
                    case CrplCore.STATEMENT.GETMOUSESCREENPIXELPOSITION:
                        this.stack.Push(new CrplCore.Data(Input.mousePosition.x));
                        this.stack.Push(new CrplCore.Data(Input.mousePosition.y));
                        break;
                    case CrplCore.STATEMENT.GETMOUSEPOSITION:
                        {
                            Vector3 worldPos = GameSpace.instance.mainCamera.ScreenToWorldPoint(Input.mousePosition);
                            this.stack.Push(new CrplCore.Data(worldPos.x));
                            this.stack.Push(new CrplCore.Data(worldPos.y));
                            break;
                        }
                    case CrplCore.STATEMENT.GETMOUSECELL:
                        {
                            Vector3 worldPos = GameSpace.instance.mainCamera.ScreenToWorldPoint(Input.mousePosition);
                            this.stack.Push(new CrplCore.Data(GameSpace.instance.GetGameSpaceX(worldPos.x)));
                            this.stack.Push(new CrplCore.Data(GameSpace.instance.GetGameSpaceY(worldPos.y)));
                            break;
                        }
                    case CrplCore.STATEMENT.ENABLENORMALKEYINPUT:
                        {
                            int enable = this.GetIntFromStack();
                            GameSpace.instance.keyboardInput = ((enable != 0) ? true : false);
                            break;
                        }
                    case CrplCore.STATEMENT.ENABLENORMALMOUSE:
                        {
                            int enable = this.GetIntFromStack();
                            GameSpace.instance.commandCenter.mouseDisabled = ((enable != 0) ? false : true);
                            break;
                        }
                    case CrplCore.STATEMENT.ENABLEALTERNATECONTROLMODE:
                        {
                            int enable = this.GetIntFromStack();
                            GameSpace.instance.alternateControlMode = ((enable != 0) ? true : false);
                            break;
                        }
                    case CrplCore.STATEMENT.ENABLENORMALZOOMCONTROL:
                        {
                            int enable = this.GetIntFromStack();
                            GameSpace.instance.zoomControl = (enable != 0);
                            break;
                        }
                    case CrplCore.STATEMENT.SETCAMERAPOSITION:
                        {
                            float y = this.GetFloatFromStack();
                            float x = this.GetFloatFromStack();
                            GameSpace.instance.MoveMap(new Vector3(x, y, -500f));
                            break;
                        }
                    case CrplCore.STATEMENT.GETCAMERAPOSITION:
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.mainCamera.transform.position.x));
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.mainCamera.transform.position.y));
                        break;
                    case CrplCore.STATEMENT.SETCAMERAZOOM:
                        {
                            float zoom = (float)this.GetIntFromStack();
                            zoom += 4f;
                            if (zoom < 4f)
                            {
                                zoom = 4f;
                            }
                            else if (zoom > 16f)
                            {
                                zoom = 16f;
                            }
                            GameSpace.instance.SetZoom(zoom);
                            GameSpace.instance.SetZoomSliderBasedOnNotch();
                            break;
                        }
                    case CrplCore.STATEMENT.GETCAMERAZOOM:
                        {
                            float zoomNotch = GameSpace.instance.GetZoomNotch();
                            this.stack.Push(new CrplCore.Data(zoomNotch - 4f));
                            break;
                        }
                    case CrplCore.STATEMENT.RESETGAMETIME:
                        GameSpace.instance.updateCount = 0;
                        break;
                    case CrplCore.STATEMENT.SETGAMETIME:
                        {
                            float seconds = this.GetFloatFromStack();
                            if (seconds < 0f)
                            {
                                seconds = 0f;
                            }
                            GameSpace.instance.updateCount = (int)(seconds * 30f);
                            break;
                        }
                    case CrplCore.STATEMENT.SETGAMETIMEFRAMES:
                        {
                            int frames = this.GetIntFromStack();
                            if (frames < 0)
                            {
                                frames = 0;
                            }
                            GameSpace.instance.updateCount = frames;
                            break;
                        }
                    case CrplCore.STATEMENT.GETGAMETIMEFRAMES:
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.updateCount));
                        break;
                    case CrplCore.STATEMENT.PAUSEGAME:
                        if (GameSpace.instance.pauseCount <= 0)
                        {
                            GameSpace.instance.paused = true;
                        }
                        break;
                    case CrplCore.STATEMENT.UNPAUSEGAME:
                        GameSpace.instance.paused = false;
                        break;
                    case CrplCore.STATEMENT.OPERATEWHILEPAUSED:
                        this.operateWhilePaused = (this.GetIntFromStack() == 1);
                        break;
                    case CrplCore.STATEMENT.ISPAUSED:
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.paused ? 1 : 0));
                        break;
                    case CrplCore.STATEMENT.USERCANCEL:
                        GameSpace.instance.commandCenter.OnCancelButtonDown();
                        break;
                    case CrplCore.STATEMENT.GETSCORE:
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.score));
                        break;
                    case CrplCore.STATEMENT.SETADDITIONALSCORE:
                        {
                            int score = this.GetIntFromStack();
                            GameSpace.instance.additionalScore = score;
                            break;
                        }
                    case CrplCore.STATEMENT.GETADDITIONALSCORE:
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.additionalScore));
                        break;
                    case CrplCore.STATEMENT.ADDADDITIONALSCORE:
                        {
                            int amount = this.GetIntFromStack();
                            GameSpace.instance.additionalScore += amount;
                            break;
                        }
                    case CrplCore.STATEMENT.GETMISSIONMODE:
                        this.stack.Push(new CrplCore.Data(GameSpace.missionMode));
                        break;
                    case CrplCore.STATEMENT.SHOWMESSAGEDIALOG:
                        {
                            string buttonB = this.GetStringFromStack();
                            string buttonA = this.GetStringFromStack();
                            string title = this.GetStringFromStack();
                            this.ShowMessageDialog(title, buttonA, buttonB);
                            break;
                        }
                    case CrplCore.STATEMENT.ISMESSAGEDIALOGSHOWING:
                        if (this.infoPanel == null)
                        {
                            this.infoPanel = UberFind.Find("UI Root (2D)", "CRPLInfoPanel");
                        }
                        this.stack.Push(new CrplCore.Data(this.infoPanel.active ? 1 : 0));
                        break;
                    case CrplCore.STATEMENT.EQ0:
                        {
                            CrplCore.Data value;
                            if (this.stack.Count > 0)
                            {
                                value = this.stack.Pop();
                            }
                            else
                            {
                                value = new CrplCore.Data(0);
                            }
                            bool isZero = false;
                            if (value.GetType() == CrplCore.Data.TYPE.FLOAT)
                            {
                                isZero = (value.GetFloat() == 0f);
                            }
                            else
                            {
                                isZero = (value.GetInt() == 0);
                            }
                            if (isZero)
                            {
                                this.stack.Push(new CrplCore.Data(1));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.NEQ0:
                        {
                            CrplCore.Data value;
                            if (this.stack.Count > 0)
                            {
                                value = this.stack.Pop();
                            }
                            else
                            {
                                value = new CrplCore.Data(0);
                            }
                            bool isNonZero = false;
                            if (value.GetType() == CrplCore.Data.TYPE.FLOAT)
                            {
                                isNonZero = (value.GetFloat() != 0f);
                            }
                            else
                            {
                                isNonZero = (value.GetInt() != 0);
                            }
                            if (isNonZero)
                            {
                                this.stack.Push(new CrplCore.Data(1));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.MAPWIDTH:
                        this.stack.Push(new CrplCore.Data(GameSpace.GAMESPACE_WIDTH));
                        break;
                    case CrplCore.STATEMENT.MAPHEIGHT:
                        this.stack.Push(new CrplCore.Data(GameSpace.GAMESPACE_HEIGHT));
                        break;
                    case CrplCore.STATEMENT.SCREENWIDTH:
                        this.stack.Push(new CrplCore.Data(Screen.width));
                        break;
                    case CrplCore.STATEMENT.SCREENHEIGHT:
                        this.stack.Push(new CrplCore.Data(Screen.height));
                        break;
                    case CrplCore.STATEMENT.DELAY:
                        this.delay = this.GetIntFromStack();
                        this.currentDelayCount = 0;
                        break;
                    case CrplCore.STATEMENT.DEBUG:
                        {
                            CrplCore.Data value = this.stack.Peek();
                            Debug.Log(string.Concat(new object[]
                            {
                            value.GetType(),
                            " ",
                            value.GetInt(),
                            " ",
                            value.GetFloat(),
                            " ",
                            value.GetString()
                            }));
                            break;
                        }
                    case CrplCore.STATEMENT.TRACE:
                        this.traceQueue.Enqueue(this.GetStringFromStack());
                        break;
                    case CrplCore.STATEMENT.TRACE2:
                        {
                            string second = this.GetStringFromStack();
                            string first = this.GetStringFromStack();
                            string message = first + " " + second;
                            this.traceQueue.Enqueue(message);
                            break;
                        }
                    case CrplCore.STATEMENT.TRACE3:
                        {
                            string third = this.GetStringFromStack();
                            string second = this.GetStringFromStack();
                            string first = this.GetStringFromStack();
                            string message = string.Concat(new string[]
                            {
                            first,
                            " ",
                            second,
                            " ",
                            third
                            });
                            this.traceQueue.Enqueue(message);
                            break;
                        }
                    case CrplCore.STATEMENT.TRACE4:
                        {
                            string fourth = this.GetStringFromStack();
                            string third = this.GetStringFromStack();
                            string second = this.GetStringFromStack();
                            string first = this.GetStringFromStack();
                            string message = string.Concat(new string[]
                            {
                            first,
                            " ",
                            second,
                            " ",
                            third,
                            " ",
                            fourth
                            });
                            this.traceQueue.Enqueue(message);
                            break;
                        }
                    case CrplCore.STATEMENT.TRACE5:
                        {
                            string fifth = this.GetStringFromStack();
                            string fourth = this.GetStringFromStack();
                            string third = this.GetStringFromStack();
                            string second = this.GetStringFromStack();
                            string first = this.GetStringFromStack();
                            string message = string.Concat(new string[]
                            {
                            first,
                            " ",
                            second,
                            " ",
                            third,
                            " ",
                            fourth,
                            " ",
                            fifth
                            });
                            this.traceQueue.Enqueue(message);
                            break;
                        }
                    case CrplCore.STATEMENT.TRACESTACK:
                        {
                            StringBuilder sb = new StringBuilder();
                            foreach (CrplCore.Data value in this.stack)
                            {
                                StringBuilder line = new StringBuilder();
                                if (value.GetType() == CrplCore.Data.TYPE.INT)
                                {
                                    line.Append("int: ");
                                }
                                else if (value.GetType() == CrplCore.Data.TYPE.FLOAT)
                                {
                                    line.Append("float: ");
                                }
                                else if (value.GetType() == CrplCore.Data.TYPE.STRING)
                                {
                                    line.Append("string: ");
                                }
                                else if (value.GetType() == CrplCore.Data.TYPE.NONE)
                                {
                                    line.Append("null: ");
                                }
                                line.Append(value.GetString());
                                line.Append("\n");
                                sb.Append(line);
                            }
                            sb.Insert(0, "-- Stack Top --\n");
                            sb.Append("-- Stack Bottom --\n");
                            this.traceQueue.Enqueue(sb.ToString());
                            break;
                        }
                    case CrplCore.STATEMENT.CLEARTRACELOG:
                        this.traceQueue.Clear();
                        break;
                    case CrplCore.STATEMENT.SHOWTRACELOG:
                        this.baseUnit.showTraceWindow = true;
                        break;
                    case CrplCore.STATEMENT.HIDETRACELOG:
                        this.baseUnit.showTraceWindow = false;
                        break;
                    case CrplCore.STATEMENT.GETUPDATECOUNT:
                        this.stack.Push(new CrplCore.Data(this.updateCount));
                        break;
                    case CrplCore.STATEMENT.ELAPSEDTIME:
                        this.stack.Push(new CrplCore.Data((DateTime.Now.Ticks - GameSpace.appStartTime) / 10000f));
                        break;
                    case CrplCore.STATEMENT.RANDINT:
                        {
                            int max = this.GetIntFromStack();
                            int min = this.GetIntFromStack();
                            int range = max - min;
                            double rand = GameSpace.instance.RandDouble();
                            if (rand == 1.0)
                            {
                                rand = 0.99999;
                            }
                            int offset = (int)(rand * (double)range);
                            this.stack.Push(new CrplCore.Data(min + offset));
                            break;
                        }
                    case CrplCore.STATEMENT.RANDFLOAT:
                        this.stack.Push(new CrplCore.Data((float)GameSpace.instance.RandDouble()));
                        break;
                    case CrplCore.STATEMENT.RANDCOORDS:
                        {
                            int x = (int)(GameSpace.instance.RandDouble() * (double)GameSpace.GAMESPACE_WIDTH);
                            int y = (int)(GameSpace.instance.RandDouble() * (double)GameSpace.GAMESPACE_HEIGHT);
                            this.stack.Push(new CrplCore.Data(x));
                            this.stack.Push(new CrplCore.Data(y));
                            break;
                        }
                    case CrplCore.STATEMENT.RANDCOORDSINRANGE:
                        {
                            float range = this.GetFloatFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            float diameter = range * 2f + 1f;
                            int attempts = 0;
                            bool done = false;
                            while (!done)
                            {
                                int randX = (int)((float)x - range + (float)GameSpace.instance.RandDouble() * diameter);
                                int randY = (int)((float)y - range + (float)GameSpace.instance.RandDouble() * diameter);
                                if (randX >= 0 && randY >= 0 && randX < GameSpace.GAMESPACE_WIDTH && randY < GameSpace.GAMESPACE_HEIGHT && Mathf.Sqrt((float)((x - randX) * (x - randX) + (y - randY) * (y - randY))) <= range)
                                {
                                    this.stack.Push(new CrplCore.Data(randX));
                                    this.stack.Push(new CrplCore.Data(randY));
                                    break;
                                }
                                attempts++;
                                if (attempts > 1000)
                                {
                                    this.stack.Push(new CrplCore.Data(x));
                                    this.stack.Push(new CrplCore.Data(y));
                                    done = true;
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.RANDXCOORD:
                        {
                            int x = (int)(GameSpace.instance.RandDouble() * (double)GameSpace.GAMESPACE_WIDTH);
                            this.stack.Push(new CrplCore.Data(x));
                            break;
                        }
                    case CrplCore.STATEMENT.RANDYCOORD:
                        {
                            int y = (int)(GameSpace.instance.RandDouble() * (double)GameSpace.GAMESPACE_HEIGHT);
                            this.stack.Push(new CrplCore.Data(y));
                            break;
                        }
                    case CrplCore.STATEMENT.RANDUNITCOORDS:
                        {
                            int x;
                            int y;
                            if (this.GetRandomUnit(out x, out y))
                            {
                                this.stack.Push(new CrplCore.Data(x));
                                this.stack.Push(new CrplCore.Data(y));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(-1));
                                this.stack.Push(new CrplCore.Data(-1));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.CURRENTCOORDS:
                        this.stack.Push(new CrplCore.Data(this.GetGameSpaceX()));
                        this.stack.Push(new CrplCore.Data(this.GetGameSpaceY()));
                        break;
                    case CrplCore.STATEMENT.CURRENTX:
                        this.stack.Push(new CrplCore.Data(this.GetGameSpaceX()));
                        break;
                    case CrplCore.STATEMENT.CURRENTY:
                        this.stack.Push(new CrplCore.Data(this.GetGameSpaceY()));
                        break;
                    case CrplCore.STATEMENT.SETCURRENTCOORDS:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            this.baseUnit.coordX = GameSpace.instance.GetWorldX(x);
                            this.baseUnit.coordY = GameSpace.instance.GetWorldY(y);
                            break;
                        }
                    case CrplCore.STATEMENT.SETCURRENTX:
                        {
                            int x = this.GetIntFromStack();
                            this.baseUnit.coordX = GameSpace.instance.GetWorldX(x);
                            break;
                        }
                    case CrplCore.STATEMENT.SETCURRENTY:
                        {
                            int y = this.GetIntFromStack();
                            this.baseUnit.coordY = GameSpace.instance.GetWorldY(y);
                            break;
                        }
                    case CrplCore.STATEMENT.CURRENTPIXELCOORDS:
                        this.stack.Push(new CrplCore.Data(this.baseUnit.coordX));
                        this.stack.Push(new CrplCore.Data(this.baseUnit.coordY));
                        break;
                    case CrplCore.STATEMENT.GETUNITTRANSFORMPOSITION:
                        this.stack.Push(new CrplCore.Data(this.baseUnit.transform.position.x));
                        this.stack.Push(new CrplCore.Data(this.baseUnit.transform.position.y));
                        this.stack.Push(new CrplCore.Data(this.baseUnit.transform.position.z));
                        break;
                    case CrplCore.STATEMENT.SETSCREENMODE:
                        {
                            int screenMode = this.GetIntFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).screenMode = (screenMode != 0);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETSCREENCOORDS:
                        {
                            float y = this.GetFloatFromStack();
                            float x = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).screenX = x;
                                (this.baseUnit as CRPLTowerManager).screenY = y;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETSCREENCOORDX:
                        {
                            float x = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).screenX = x;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETSCREENCOORDY:
                        {
                            float y = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).screenY = y;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETSCREENPIXELCOORDS:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).screenX = (float)x / (float)Screen.width;
                                (this.baseUnit as CRPLTowerManager).screenY = (float)y / (float)Screen.height;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETSCREENPIXELCOORDX:
                        {
                            int x = this.GetIntFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).screenX = (float)x / (float)Screen.width;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETSCREENPIXELCOORDY:
                        {
                            int y = this.GetIntFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).screenY = (float)y / (float)Screen.height;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETTARGETOFFSETX:
                        this.stack.Push(new CrplCore.Data(this.baseUnit.targetCoordOffsetX));
                        break;
                    case CrplCore.STATEMENT.GETTARGETOFFSETY:
                        this.stack.Push(new CrplCore.Data(this.baseUnit.targetCoordOffsetY));
                        break;
                    case CrplCore.STATEMENT.SETTARGETOFFSETX:
                        {
                            float offset = this.GetFloatFromStack();
                            this.baseUnit.targetCoordOffsetX = offset;
                            break;
                        }
                    case CrplCore.STATEMENT.SETTARGETOFFSETY:
                        {
                            float offset = this.GetFloatFromStack();
                            this.baseUnit.targetCoordOffsetY = offset;
                            break;
                        }
                    case CrplCore.STATEMENT.GETUNITTARGETOFFSETX:
                        {
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit != null)
                            {
                                this.stack.Push(new CrplCore.Data(unit.targetCoordOffsetX));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETUNITTARGETOFFSETY:
                        {
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit != null)
                            {
                                this.stack.Push(new CrplCore.Data(unit.targetCoordOffsetY));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETUNITTARGETOFFSETX:
                        {
                            float offset = this.GetFloatFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit != null)
                            {
                                unit.targetCoordOffsetX = offset;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETUNITTARGETOFFSETY:
                        {
                            float offset = this.GetFloatFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit != null)
                            {
                                unit.targetCoordOffsetY = offset;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETUNITSELECTABLEOVERRIDE:
                        {
                            int selectable = this.GetIntFromStack();
                            int uid = this.GetIntFromStack();
                            UnitManager unit = XMLHelper.GetUnitByUID(uid);
                            if (unit != null)
                            {
                                unit.overrideNoSelect = (selectable == 0);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.CELLTOPIXEL:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            float worldX = GameSpace.instance.GetWorldX(x);
                            float worldY = GameSpace.instance.GetWorldY(y);
                            this.stack.Push(new CrplCore.Data(worldX));
                            this.stack.Push(new CrplCore.Data(worldY));
                            break;
                        }
                    case CrplCore.STATEMENT.PIXELTOCELL:
                        {
                            float y = this.GetFloatFromStack();
                            float x = this.GetFloatFromStack();
                            float gameSpaceX = GameSpace.instance.GetGameSpaceX(x);
                            float gameSpaceY = GameSpace.instance.GetGameSpaceY(y);
                            this.stack.Push(new CrplCore.Data(gameSpaceX));
                            this.stack.Push(new CrplCore.Data(gameSpaceY));
                            break;
                        }
                    case CrplCore.STATEMENT.CREATERUNNER:
                        {
                            float payload = this.GetFloatFromStack();
                            float health = this.GetFloatFromStack();
                            float speed = this.GetFloatFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            this.CreateRunner(x, y, speed, health, this.GetCreeperFromFloat(payload));
                            break;
                        }
                    case CrplCore.STATEMENT.CREATESPORE:
                        {
                            float payload = this.GetFloatFromStack();
                            float health = this.GetFloatFromStack();
                            int targetY = this.GetIntFromStack();
                            int targetX = this.GetIntFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            this.CreateSpore(x, y, targetX, targetY, health, this.GetCreeperFromFloat(payload));
                            break;
                        }
                    case CrplCore.STATEMENT.CREATEEFFECT:
                        {
                            float speed = this.GetFloatFromStack();
                            float scaleY = this.GetFloatFromStack();
                            float scaleX = this.GetFloatFromStack();
                            float z = this.GetFloatFromStack();
                            float y = this.GetFloatFromStack();
                            float x = this.GetFloatFromStack();
                            int effectType = this.GetIntFromStack();
                            this.CreateEffect(effectType, x, y, z, scaleX, scaleY, speed, -1);
                            break;
                        }
                    case CrplCore.STATEMENT.CREATEEFFECTCLIPPED:
                        {
                            int abortTime = this.GetIntFromStack();
                            float speed = this.GetFloatFromStack();
                            float scaleY = this.GetFloatFromStack();
                            float scaleX = this.GetFloatFromStack();
                            float z = this.GetFloatFromStack();
                            float y = this.GetFloatFromStack();
                            float x = this.GetFloatFromStack();
                            int effectType = this.GetIntFromStack();
                            this.CreateEffect(effectType, x, y, z, scaleX, scaleY, speed, abortTime);
                            break;
                        }
                    case CrplCore.STATEMENT.CREATEMIST:
                        {
                            int blue = this.GetIntFromStack();
                            int green = this.GetIntFromStack();
                            int red = this.GetIntFromStack();
                            float z = this.GetFloatFromStack();
                            float y = this.GetFloatFromStack();
                            float x = this.GetFloatFromStack();
                            MistManager.GetMist(x, y, z, new Color((float)red / 255f, (float)green / 255f, (float)blue / 255f));
                            break;
                        }
                    case CrplCore.STATEMENT.GETDIGITALIS:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(this.GetFloatFromCreeper(GameSpace.instance.digitalis.GetDigitalis(x, y))));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETDIGITALIS:
                        {
                            float amount = this.GetFloatFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT && GameSpace.instance.digitalis.growthData[x + y * GameSpace.GAMESPACE_WIDTH])
                            {
                                int raw = (int)(1000000f * amount);
                                if (amount < 0f)
                                {
                                    raw = -1000000;
                                }
                                GameSpace.instance.digitalis.digitalisData[x + y * GameSpace.GAMESPACE_WIDTH] = raw;
                            }
                        }
                        break;
                    case CrplCore.STATEMENT.GETDIGITALISRAW:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.digitalis.GetDigitalis(x, y)));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETDIGITALISRAW:
                        {
                            int amount = this.GetIntFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT && GameSpace.instance.digitalis.growthData[x + y * GameSpace.GAMESPACE_WIDTH])
                            {
                                GameSpace.instance.digitalis.digitalisData[x + y * GameSpace.GAMESPACE_WIDTH] = amount;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETDIGITALISGROWTH:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.digitalis.GetGrowthSpot(x, y) ? 1 : 0));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETDIGITALISGROWTH:
                        {
                            int growth = this.GetIntFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                if (growth != 0)
                                {
                                    GameSpace.instance.digitalis.AddGrowthSpot(x, y, false);
                                }
                                else
                                {
                                    GameSpace.instance.digitalis.RemoveGrowthSpot(x, y, false);
                                }
                                GameSpace.instance.digitalis.forceRefresh = true;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.ISDIGITALISCONNECTED:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            this.stack.Push(new CrplCore.Data(GameSpace.instance.digitalis.IsConnected(x, y) ? 1 : 0));
                            break;
                        }
                    case CrplCore.STATEMENT.GETCREEPER:
                        {
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            int creeper = GameSpace.instance.creeperSimulation.GetCreeper(x, y, false);
                            this.stack.Push(new CrplCore.Data(this.GetFloatFromCreeper(creeper)));
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPER:
                        {
                            float amount = this.GetFloatFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                GameSpace.instance.creeperSimulation.SetCreeper(this.GetCreeperFromFloat(amount), x, y, false);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPERNOLOWER:
                        {
                            float amount = this.GetFloatFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                            {
                                GameSpace.instance.creeperSimulation.SetCreeper(this.GetCreeperFromFloat(amount), x, y, true);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.ADDCREEPER:
                        {
                            float amount = this.GetFloatFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            GameSpace.instance.creeperSimulation.AddCreeper(x, y, this.GetCreeperFromFloat(amount), true, false);
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPERFLOWRATE:
                        {
                            float rate = this.GetFloatFromStack();
                            GameSpace.instance.creeperSimulation.TRANSFER_MUL_RL = rate / 5f;
                            GameSpace.instance.creeperSimulation.TRANSFER_MUL_UD = rate / 5f;
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPERFLOWRATERL:
                        {
                            float rate = this.GetFloatFromStack();
                            GameSpace.instance.creeperSimulation.TRANSFER_MUL_RL = rate / 5f;
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPERFLOWRATEUD:
                        {
                            float rate = this.GetFloatFromStack();
                            GameSpace.instance.creeperSimulation.TRANSFER_MUL_UD = rate / 5f;
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPERFLOWRATEONDIGITALIS:
                        {
                            float rate = this.GetFloatFromStack();
                            GameSpace.instance.creeperSimulation.TRANSFER_MUL_DIG_RL = rate / 5f;
                            GameSpace.instance.creeperSimulation.TRANSFER_MUL_DIG_UD = rate / 5f;
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPERFLOWRATEONDIGITALISRL:
                        {
                            float rate = this.GetFloatFromStack();
                            GameSpace.instance.creeperSimulation.TRANSFER_MUL_DIG_RL = rate / 5f;
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPERFLOWRATEONDIGITALISUD:
                        {
                            float rate = this.GetFloatFromStack();
                            GameSpace.instance.creeperSimulation.TRANSFER_MUL_DIG_UD = rate / 5f;
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPEREVAPORATIONLIMIT:
                        {
                            int limit = this.GetIntFromStack();
                            if (limit >= 0 && limit <= 2147483647)
                            {
                                GameSpace.instance.creeperSimulation.MIN_HEAT = limit;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPERMAX:
                        {
                            int max = this.GetIntFromStack();
                            if (max >= 0 && max <= 2147483647)
                            {
                                GameSpace.instance.creeperSimulation.MAX_HEAT = max;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETANTICREEPERMAX:
                        {
                            int max = this.GetIntFromStack();
                            if (max >= 0 && max <= 2147483647)
                            {
                                GameSpace.instance.creeperSimulation.MAX_ACHEAT = max;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETCREEPERCOLORS:
                        {
                            int acBlue = this.GetIntFromStack();
                            int acGreen = this.GetIntFromStack();
                            int acRed = this.GetIntFromStack();
                            int blue = this.GetIntFromStack();
                            int green = this.GetIntFromStack();
                            int red = this.GetIntFromStack();
                            GameSpace.instance.creeperSimulation.RefreshCreeperTexture((float)red / 255f, (float)green / 255f, (float)blue / 255f, (float)acRed / 255f, (float)acGreen / 255f, (float)acBlue / 255f);
                            break;
                        }
                    case CrplCore.STATEMENT.GETCREEPERCOLORS:
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.lastCreeperRed));
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.lastCreeperGreen));
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.lastCreeperBlue));
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.lastACRed));
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.lastACGreen));
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.lastACBlue));
                        break;
                    case CrplCore.STATEMENT.FLOODFILLTERRAIN:
                        {
                            int limit = this.GetIntFromStack();
                            int fullCellsOnly = this.GetIntFromStack();
                            int avoidOccupied = this.GetIntFromStack();
                            int maxHeight = this.GetIntFromStack();
                            int minHeight = this.GetIntFromStack();
                            int y = this.GetIntFromStack();
                            int x = this.GetIntFromStack();
                            if (minHeight < 0)
                            {
                                minHeight = 500;
                            }
                            else
                            {
                                minHeight--;
                            }
                            if (maxHeight < 0)
                            {
                                maxHeight = 500;
                            }
                            else
                            {
                                maxHeight--;
                            }
                            if (limit < 0)
                            {
                                limit = int.MaxValue;
                            }
                            if (x < 0 || y < 0 || x >= GameSpace.GAMESPACE_WIDTH || y >= GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(new List<CrplCore.Data>()));
                            }
                            else
                            {
                                List<CrplCore.Data> cells;
                                this.FloodFillTerrain(x + y * GameSpace.GAMESPACE_WIDTH, minHeight, maxHeight, avoidOccupied == 1, fullCellsOnly == 1, limit, out cells);
                                this.stack.Push(new CrplCore.Data(cells));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.PATHFINDTERRAIN:
                        {
                            int fullCellsOnly = this.GetIntFromStack();
                            int avoidOccupied = this.GetIntFromStack();
                            int maxHeight = this.GetIntFromStack();
                            int minHeight = this.GetIntFromStack();
                            int goalY = this.GetIntFromStack();
                            int goalX = this.GetIntFromStack();
                            int startY = this.GetIntFromStack();
                            int startX = this.GetIntFromStack();
                            if (minHeight < 0)
                            {
                                minHeight = 500;
                            }
                            else
                            {
                                minHeight--;
                            }
                            if (maxHeight < 0)
                            {
                                maxHeight = 500;
                            }
                            else
                            {
                                maxHeight--;
                            }
                            if (startX < 0 || startY < 0 || startX >= GameSpace.GAMESPACE_WIDTH || startY >= GameSpace.GAMESPACE_HEIGHT || goalX < 0 || goalY < 0 || goalX >= GameSpace.GAMESPACE_WIDTH || goalY >= GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(new List<CrplCore.Data>()));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(this.GetCourseTerrain(startX + startY * GameSpace.GAMESPACE_WIDTH, goalX + goalY * GameSpace.GAMESPACE_WIDTH, minHeight, maxHeight, avoidOccupied == 1, fullCellsOnly == 1)));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.ISCREEPERINRANGE:
                        {
                            int intFromStack111 = this.GetIntFromStack();
                            int intFromStack112 = this.GetIntFromStack();
                            int intFromStack113 = this.GetIntFromStack();
                            int intFromStack114 = this.GetIntFromStack();
                            int intFromStack115 = this.GetIntFromStack();
                            int intFromStack116 = this.GetIntFromStack();
                            int intFromStack117 = this.GetIntFromStack();
                            this.stack.Push(new CrplCore.Data(this.IsCreeperInRange(intFromStack117, intFromStack116, intFromStack115, intFromStack114, intFromStack113 != 0, intFromStack112 != 0, intFromStack111 != 0) ? 1 : 0));
                            break;
                        }
                    case CrplCore.STATEMENT.DAMAGECREEPER:
                        {
                            int intFromStack118 = this.GetIntFromStack();
                            int value4 = this.GetIntFromStack();
                            int intFromStack119 = this.GetIntFromStack();
                            int intFromStack120 = this.GetIntFromStack();
                            int intFromStack121 = this.GetIntFromStack();
                            int intFromStack122 = this.GetIntFromStack();
                            GameSpace.instance.creeperSimulation.DamageCreeper(intFromStack122, intFromStack121, intFromStack120, intFromStack119, -value4, intFromStack118 != 0);
                            break;
                        }
                    case CrplCore.STATEMENT.GETDEEPESTCREEPERCELL:
                        {
                            int deepestCreeperLocation = GameSpace.instance.creeperSimulation.GetDeepestCreeperLocation(false);
                            if (deepestCreeperLocation < 0 || deepestCreeperLocation > GameSpace.instance.creeperSimulation.data.Length || GameSpace.instance.creeperSimulation.data[deepestCreeperLocation] <= 0)
                            {
                                this.stack.Push(new CrplCore.Data(-1));
                                this.stack.Push(new CrplCore.Data(-1));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(deepestCreeperLocation % GameSpace.GAMESPACE_WIDTH));
                                this.stack.Push(new CrplCore.Data(deepestCreeperLocation / GameSpace.GAMESPACE_WIDTH));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETNEARESTGROUNDENEMY:
                        {
                            int intFromStack123 = this.GetIntFromStack();
                            int intFromStack124 = this.GetIntFromStack();
                            int intFromStack125 = this.GetIntFromStack();
                            int intFromStack126 = this.GetIntFromStack();
                            int intFromStack127 = this.GetIntFromStack();
                            int intFromStack128 = this.GetIntFromStack();
                            int intFromStack129 = this.GetIntFromStack();
                            int data19;
                            int data20;
                            this.GetNearestGroundEnemy(intFromStack129, intFromStack128, intFromStack127, intFromStack126 != 0, intFromStack125 != 0, intFromStack124 != 0, intFromStack123 != 0, out data19, out data20);
                            this.stack.Push(new CrplCore.Data(data19));
                            this.stack.Push(new CrplCore.Data(data20));
                            break;
                        }
                    case CrplCore.STATEMENT.GETRUNNERCOUNT:
                        this.stack.Push(new CrplCore.Data(this.baseUnit.runnerCount));
                        break;
                    case CrplCore.STATEMENT.GETGLOBALRUNNERCOUNT:
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.runners.Count));
                        break;
                    case CrplCore.STATEMENT.GETCOMMANDNODECOUNT:
                        {
                            int num12 = 0;
                            using (List<CommandNodeManager>.Enumerator enumerator = GameSpace.instance.commandNodes.GetEnumerator())
                            {
                                while (enumerator.MoveNext())
                                {
                                    if (!enumerator.Current.destroyed)
                                    {
                                        num12++;
                                    }
                                }
                            }
                            this.stack.Push(new CrplCore.Data(num12));
                            break;
                        }
                    case CrplCore.STATEMENT.GETUNITCOUNTINRANGE:
                        {
                            float floatFromStack57 = this.GetFloatFromStack();
                            int intFromStack130 = this.GetIntFromStack();
                            int intFromStack131 = this.GetIntFromStack();
                            int unitCount = this.GetUnitCount(intFromStack131, intFromStack130, floatFromStack57);
                            this.stack.Push(new CrplCore.Data(unitCount));
                            break;
                        }
                    case CrplCore.STATEMENT.ISTERRAINLOS:
                        {
                            int intFromStack132 = this.GetIntFromStack();
                            int intFromStack133 = this.GetIntFromStack();
                            int intFromStack134 = this.GetIntFromStack();
                            int intFromStack135 = this.GetIntFromStack();
                            if (intFromStack132 < 0 || intFromStack133 < 0 || intFromStack132 >= GameSpace.GAMESPACE_WIDTH || intFromStack133 >= GameSpace.GAMESPACE_HEIGHT || intFromStack134 < 0 || intFromStack135 < 0 || intFromStack134 >= GameSpace.GAMESPACE_WIDTH || intFromStack135 >= GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(Util.hasLOS(intFromStack135, intFromStack134, intFromStack133, intFromStack132, false, false) ? 1 : 0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETALLUNITSINRANGE:
                        {
                            int intFromStack136 = this.GetIntFromStack();
                            float interval = this.GetFloatFromStack();
                            int intFromStack137 = this.GetIntFromStack();
                            int intFromStack138 = this.GetIntFromStack();
                            this.GetAllUnitsInRange(intFromStack138, intFromStack137, interval, intFromStack136 != 0);
                            break;
                        }
                    case CrplCore.STATEMENT.GETUNITSINRANGE:
                        {
                            float interval2 = this.GetFloatFromStack();
                            int intFromStack139 = this.GetIntFromStack();
                            int intFromStack140 = this.GetIntFromStack();
                            this.GetUnitsInRange(intFromStack140, intFromStack139, interval2, false);
                            break;
                        }
                    case CrplCore.STATEMENT.GETENEMYUNITSINRANGE:
                        {
                            float interval3 = this.GetFloatFromStack();
                            int intFromStack141 = this.GetIntFromStack();
                            int intFromStack142 = this.GetIntFromStack();
                            this.GetUnitsInRange(intFromStack142, intFromStack141, interval3, true);
                            break;
                        }
                    case CrplCore.STATEMENT.GETCORESWITHVAR:
                        {
                            CrplCore.Data data21;
                            if (this.stack.Count > 0)
                            {
                                data21 = this.stack.Pop();
                            }
                            else
                            {
                                data21 = new CrplCore.Data();
                                this.traceQueue.Enqueue("WARNING: Taking item from an empty stack: " + this.commands[this.currentCommandIndex].statement.ToString() + " at line " + command.lineNumber);
                            }
                            string key4 = this.GetStringFromStack();
                            HashSet<CRPLTowerManager> crplCoresWithVar = this.GetCrplCoresWithVar(key4, data21);
                            foreach (CRPLTowerManager crpltowerManager in crplCoresWithVar)
                            {
                                this.stack.Push(new CrplCore.Data((int)crpltowerManager.unitUID));
                            }
                            this.stack.Push(new CrplCore.Data(crplCoresWithVar.Count));
                            break;
                        }
                    case CrplCore.STATEMENT.GETUNITAT:
                        {
                            int intFromStack143 = this.GetIntFromStack();
                            int intFromStack144 = this.GetIntFromStack();
                            int unitAt = this.GetUnitAt(intFromStack144, intFromStack143);
                            this.stack.Push(new CrplCore.Data(unitAt));
                            break;
                        }
                    case CrplCore.STATEMENT.GETTECHARTIFACTTYPE:
                        {
                            int intFromStack145 = this.GetIntFromStack();
                            UnitManager unitByUID7 = XMLHelper.GetUnitByUID(intFromStack145);
                            if (unitByUID7 is TechArtifactManager)
                            {
                                this.stack.Push(new CrplCore.Data((unitByUID7 as TechArtifactManager).techType.ToString()));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data("UNKNOWN"));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTECHARTIFACTTYPE:
                        {
                            string text8 = this.GetStringFromStack();
                            int intFromStack146 = this.GetIntFromStack();
                            UnitManager unitByUID8 = XMLHelper.GetUnitByUID(intFromStack146);
                            if (unitByUID8 is TechArtifactManager)
                            {
                                try
                                {
                                    (unitByUID8 as TechArtifactManager).techType = (TechArtifactManager.TECH_TYPE)Enum.Parse(typeof(TechArtifactManager.TECH_TYPE), text8.ToUpper());
                                }
                                catch (Exception)
                                {
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTERRAIN:
                        {
                            int num13 = this.GetIntFromStack();
                            if (num13 != -1)
                            {
                                num13--;
                            }
                            int intFromStack147 = this.GetIntFromStack();
                            int intFromStack148 = this.GetIntFromStack();
                            if (num13 >= -1 && num13 <= 9)
                            {
                                if (intFromStack148 >= 0 && intFromStack147 >= 0 && intFromStack148 < GameSpace.GAMESPACE_WIDTH && intFromStack147 < GameSpace.GAMESPACE_HEIGHT)
                                {
                                    if (num13 == -1)
                                    {
                                        num13 = 500;
                                    }
                                    int num14 = GameSpace.instance.terrain.terrain[intFromStack148 + intFromStack147 * GameSpace.GAMESPACE_WIDTH];
                                    GameSpace.instance.terrain.partialTerraform[intFromStack148 + intFromStack147 * GameSpace.GAMESPACE_WIDTH] = 0;
                                    if (num13 != num14)
                                    {
                                        GameSpace.instance.terrain.terrain[intFromStack148 + intFromStack147 * GameSpace.GAMESPACE_WIDTH] = num13;
                                        GameSpace.instance.terrain.PostProcessTerrain();
                                        GameSpace.instance.terrain.RenderTerrain(intFromStack148, intFromStack147, 0, false);
                                        this.UpdateCollectors(intFromStack148, intFromStack147);
                                    }
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETVOID:
                        {
                            int num15 = 500;
                            int intFromStack149 = this.GetIntFromStack();
                            int intFromStack150 = this.GetIntFromStack();
                            if (intFromStack150 < 0 || intFromStack149 < 0 || intFromStack150 >= GameSpace.GAMESPACE_WIDTH || intFromStack149 >= GameSpace.GAMESPACE_HEIGHT)
                            {
                                break;
                            }
                            int num16 = GameSpace.instance.terrain.terrain[intFromStack150 + intFromStack149 * GameSpace.GAMESPACE_WIDTH];
                            if (num15 != num16)
                            {
                                GameSpace.instance.terrain.terraformLevels[intFromStack150 + intFromStack149 * GameSpace.GAMESPACE_WIDTH] = -1;
                                GameSpace.instance.terrain.terrain[intFromStack150 + intFromStack149 * GameSpace.GAMESPACE_WIDTH] = num15;
                                GameSpace.instance.terrain.PostProcessTerrain();
                                GameSpace.instance.terrain.RenderTerrain(intFromStack150, intFromStack149, 1, false);
                                this.UpdateCollectors(intFromStack150, intFromStack149);
                                break;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETWALL:
                        {
                            float num17 = this.GetFloatFromStack();
                            int intFromStack151 = this.GetIntFromStack();
                            int intFromStack152 = this.GetIntFromStack();
                            if (num17 < 0f)
                            {
                                num17 = 0f;
                            }
                            if (num17 > 1f)
                            {
                                num17 = 1f;
                            }
                            if (intFromStack152 < 0 || intFromStack151 < 0 || intFromStack152 >= GameSpace.GAMESPACE_WIDTH || intFromStack151 >= GameSpace.GAMESPACE_HEIGHT)
                            {
                                break;
                            }
                            int num18 = (int)(num17 * 1000000f);
                            int num19 = GameSpace.instance.terrain.walls[intFromStack152 + intFromStack151 * GameSpace.GAMESPACE_WIDTH];
                            if (num18 != num19)
                            {
                                GameSpace.instance.terrain.walls[intFromStack152 + intFromStack151 * GameSpace.GAMESPACE_WIDTH] = num18;
                                this.UpdateCollectors(intFromStack152, intFromStack151);
                                GameSpace.instance.digitalis.forceRefresh = true;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETTERRAIN:
                        {
                            int intFromStack153 = this.GetIntFromStack();
                            int intFromStack154 = this.GetIntFromStack();
                            if (intFromStack154 < 0 || intFromStack153 < 0 || intFromStack154 >= GameSpace.GAMESPACE_WIDTH || intFromStack153 >= GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(-1));
                            }
                            else
                            {
                                int num20 = GameSpace.instance.terrain.terrain[intFromStack154 + intFromStack153 * GameSpace.GAMESPACE_WIDTH];
                                if (num20 != 500)
                                {
                                    num20++;
                                }
                                else
                                {
                                    num20 = -1;
                                }
                                this.stack.Push(new CrplCore.Data(num20));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETVOID:
                        {
                            int intFromStack155 = this.GetIntFromStack();
                            int intFromStack156 = this.GetIntFromStack();
                            if (intFromStack156 < 0 || intFromStack155 < 0 || intFromStack156 >= GameSpace.GAMESPACE_WIDTH || intFromStack155 >= GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(1));
                            }
                            else
                            {
                                int num21 = GameSpace.instance.terrain.terrain[intFromStack156 + intFromStack155 * GameSpace.GAMESPACE_WIDTH];
                                this.stack.Push(new CrplCore.Data((num21 == 500) ? 1 : 0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETWALL:
                        {
                            int intFromStack157 = this.GetIntFromStack();
                            int intFromStack158 = this.GetIntFromStack();
                            if (intFromStack158 < 0 || intFromStack157 < 0 || intFromStack158 >= GameSpace.GAMESPACE_WIDTH || intFromStack157 >= GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            else
                            {
                                int num22 = GameSpace.instance.terrain.walls[intFromStack158 + intFromStack157 * GameSpace.GAMESPACE_WIDTH];
                                this.stack.Push(new CrplCore.Data(this.GetFloatFromCreeper(num22)));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTERRAINOVERRIDE:
                        {
                            int intFromStack159 = this.GetIntFromStack();
                            int intFromStack160 = this.GetIntFromStack();
                            int intFromStack161 = this.GetIntFromStack();
                            if (intFromStack159 >= -1 && intFromStack159 <= 2147)
                            {
                                if (intFromStack161 >= 0 && intFromStack160 >= 0 && intFromStack161 < GameSpace.GAMESPACE_WIDTH && intFromStack160 < GameSpace.GAMESPACE_HEIGHT)
                                {
                                    GameSpace.instance.creeperSimulation.terrainOverride[intFromStack161 + intFromStack160 * GameSpace.GAMESPACE_WIDTH] = intFromStack159;
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETTERRAINOVERRIDE:
                        {
                            int intFromStack162 = this.GetIntFromStack();
                            int intFromStack163 = this.GetIntFromStack();
                            if (intFromStack163 < 0 || intFromStack162 < 0 || intFromStack163 >= GameSpace.GAMESPACE_WIDTH || intFromStack162 >= GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.terrainOverride[intFromStack163 + intFromStack162 * GameSpace.GAMESPACE_WIDTH]));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETWIND:
                        {
                            int intFromStack164 = this.GetIntFromStack();
                            int intFromStack165 = this.GetIntFromStack();
                            GameSpace.instance.creeperSimulation.RIGHTBIAS = intFromStack165;
                            GameSpace.instance.creeperSimulation.DOWNBIAS = intFromStack164;
                            break;
                        }
                    case CrplCore.STATEMENT.SETFIELDCELL:
                        {
                            int intFromStack166 = this.GetIntFromStack();
                            int intFromStack167 = this.GetIntFromStack();
                            int intFromStack168 = this.GetIntFromStack();
                            int intFromStack169 = this.GetIntFromStack();
                            int intFromStack170 = this.GetIntFromStack();
                            int intFromStack171 = this.GetIntFromStack();
                            if (intFromStack171 >= 0 && intFromStack170 >= 0 && intFromStack171 < GameSpace.GAMESPACE_WIDTH && intFromStack170 < GameSpace.GAMESPACE_HEIGHT)
                            {
                                GameSpace.instance.creeperSimulation.fieldsEvilDownUp[intFromStack171 + intFromStack170 * GameSpace.GAMESPACE_WIDTH] = intFromStack169;
                                GameSpace.instance.creeperSimulation.fieldsEvilRightLeft[intFromStack171 + intFromStack170 * GameSpace.GAMESPACE_WIDTH] = intFromStack168;
                                GameSpace.instance.creeperSimulation.fieldsGoodDownUp[intFromStack171 + intFromStack170 * GameSpace.GAMESPACE_WIDTH] = intFromStack167;
                                GameSpace.instance.creeperSimulation.fieldsGoodRightLeft[intFromStack171 + intFromStack170 * GameSpace.GAMESPACE_WIDTH] = intFromStack166;
                                break;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETPINFIELDCELL:
                        {
                            int intFromStack172 = this.GetIntFromStack();
                            int intFromStack173 = this.GetIntFromStack();
                            int intFromStack174 = this.GetIntFromStack();
                            int intFromStack175 = this.GetIntFromStack();
                            if (intFromStack175 >= 0 && intFromStack174 >= 0 && intFromStack175 < GameSpace.GAMESPACE_WIDTH && intFromStack174 < GameSpace.GAMESPACE_HEIGHT)
                            {
                                GameSpace.instance.creeperSimulation.pinFieldsEvil[intFromStack175 + intFromStack174 * GameSpace.GAMESPACE_WIDTH] = intFromStack173;
                                GameSpace.instance.creeperSimulation.pinFieldsGood[intFromStack175 + intFromStack174 * GameSpace.GAMESPACE_WIDTH] = intFromStack172;
                                break;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETFIELDCELL:
                        {
                            int intFromStack176 = this.GetIntFromStack();
                            int intFromStack177 = this.GetIntFromStack();
                            if (intFromStack177 >= 0 && intFromStack176 >= 0 && intFromStack177 < GameSpace.GAMESPACE_WIDTH && intFromStack176 < GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.fieldsEvilDownUp[intFromStack177 + intFromStack176 * GameSpace.GAMESPACE_WIDTH]));
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.fieldsEvilRightLeft[intFromStack177 + intFromStack176 * GameSpace.GAMESPACE_WIDTH]));
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.fieldsGoodDownUp[intFromStack177 + intFromStack176 * GameSpace.GAMESPACE_WIDTH]));
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.fieldsGoodRightLeft[intFromStack177 + intFromStack176 * GameSpace.GAMESPACE_WIDTH]));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                                this.stack.Push(new CrplCore.Data(0));
                                this.stack.Push(new CrplCore.Data(0));
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETPINFIELDCELL:
                        {
                            int intFromStack178 = this.GetIntFromStack();
                            int intFromStack179 = this.GetIntFromStack();
                            if (intFromStack179 >= 0 && intFromStack178 >= 0 && intFromStack179 < GameSpace.GAMESPACE_WIDTH && intFromStack178 < GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.pinFieldsEvil[intFromStack179 + intFromStack178 * GameSpace.GAMESPACE_WIDTH]));
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.creeperSimulation.pinFieldsGood[intFromStack179 + intFromStack178 * GameSpace.GAMESPACE_WIDTH]));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETCELLOCCUPIEDCOUNT:
                        {
                            int intFromStack180 = this.GetIntFromStack();
                            int intFromStack181 = this.GetIntFromStack();
                            if (intFromStack181 >= 0 && intFromStack180 >= 0 && intFromStack181 < GameSpace.GAMESPACE_WIDTH && intFromStack180 < GameSpace.GAMESPACE_HEIGHT)
                            {
                                this.stack.Push(new CrplCore.Data(GameSpace.instance.occupiedMap[intFromStack181 + intFromStack180 * GameSpace.GAMESPACE_WIDTH]));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETCELLOCCUPIEDCOUNT:
                        {
                            int intFromStack182 = this.GetIntFromStack();
                            int intFromStack183 = this.GetIntFromStack();
                            int intFromStack184 = this.GetIntFromStack();
                            if (intFromStack184 >= 0 && intFromStack183 >= 0 && intFromStack184 < GameSpace.GAMESPACE_WIDTH && intFromStack183 < GameSpace.GAMESPACE_HEIGHT)
                            {
                                GameSpace.instance.occupiedMap[intFromStack184 + intFromStack183 * GameSpace.GAMESPACE_WIDTH] = intFromStack182;
                                break;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.ENABLETOWERFIELD:
                        {
                            int intFromStack185 = this.GetIntFromStack();
                            float fs = this.GetFloatFromStack();
                            int intFromStack186 = this.GetIntFromStack();
                            int intFromStack187 = this.GetIntFromStack();
                            int ld = this.GetIntFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).DeployField(ld, intFromStack187, intFromStack186, fs, intFromStack185 != 0);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.DISABLETOWERFIELD:
                        if (this.baseUnit is CRPLTowerManager)
                        {
                            (this.baseUnit as CRPLTowerManager).UndeployField();
                        }
                        break;
                    case CrplCore.STATEMENT.CREATEUNIT:
                        {
                            int intFromStack188 = this.GetIntFromStack();
                            int intFromStack189 = this.GetIntFromStack();
                            string type = this.GetStringFromStack();
                            this.stack.Push(new CrplCore.Data(this.CreateUnit(type, intFromStack189, intFromStack188)));
                            break;
                        }
                    case CrplCore.STATEMENT.ADDSCRIPTTOUNIT:
                        {
                            string path = this.GetStringFromStack();
                            int fromUid = this.GetIntFromStack();
                            this.AddScriptToUnit(fromUid, path);
                            break;
                        }
                    case CrplCore.STATEMENT.SETSCRIPTVAR:
                        {
                            CrplCore.Data data22;
                            if (this.stack.Count > 0)
                            {
                                data22 = this.stack.Pop();
                            }
                            else
                            {
                                data22 = new CrplCore.Data();
                                this.traceQueue.Enqueue("WARNING: Taking item from an empty stack: " + this.commands[this.currentCommandIndex].statement.ToString() + " at line " + command.lineNumber);
                            }
                            string varName = this.GetStringFromStack();
                            string path2 = this.GetStringFromStack();
                            int intFromStack190 = this.GetIntFromStack();
                            this.SetScriptVar(intFromStack190, path2, varName, data22);
                            break;
                        }
                    case CrplCore.STATEMENT.GETSCRIPTVAR:
                        {
                            string varName2 = this.GetStringFromStack();
                            string path3 = this.GetStringFromStack();
                            int intFromStack191 = this.GetIntFromStack();
                            CrplCore.Data data23 = this.GetScriptVar(intFromStack191, path3, varName2);
                            this.stack.Push(data23);
                            break;
                        }
                    case CrplCore.STATEMENT.SELF:
                        this.stack.Push(new CrplCore.Data((int)this.baseUnit.unitUID));
                        break;
                    case CrplCore.STATEMENT.GETUNITATTRIBUTE:
                        {
                            int intFromStack192 = this.GetIntFromStack();
                            int intFromStack193 = this.GetIntFromStack();
                            this.GetUnitAttribute(intFromStack193, intFromStack192);
                            break;
                        }
                    case CrplCore.STATEMENT.SETUNITATTRIBUTE:
                        {
                            CrplCore.Data data24;
                            if (this.stack.Count > 0)
                            {
                                data24 = this.stack.Pop();
                            }
                            else
                            {
                                data24 = new CrplCore.Data();
                                this.traceQueue.Enqueue("WARNING: Taking item from an empty stack: " + this.commands[this.currentCommandIndex].statement.ToString() + " at line " + command.lineNumber);
                            }
                            int intFromStack194 = this.GetIntFromStack();
                            int intFromStack195 = this.GetIntFromStack();
                            this.SetUnitAttribute(intFromStack195, intFromStack194, data24);
                            break;
                        }
                    case CrplCore.STATEMENT.GETUNITTYPE:
                        {
                            int intFromStack196 = this.GetIntFromStack();
                            this.stack.Push(new CrplCore.Data(this.GetUnitType(intFromStack196)));
                            break;
                        }
                    case CrplCore.STATEMENT.QUEUEMOVE:
                        {
                            float floatFromStack58 = this.GetFloatFromStack();
                            int intFromStack197 = this.GetIntFromStack();
                            int intFromStack198 = this.GetIntFromStack();
                            this.QueueMove(intFromStack198, intFromStack197, floatFromStack58);
                            break;
                        }
                    case CrplCore.STATEMENT.GETQUEUEDMOVECOUNT:
                        this.stack.Push(new CrplCore.Data(this.movementQueue.Count));
                        break;
                    case CrplCore.STATEMENT.ABORTMOVE:
                        if (this.movementQueue.Count > 0)
                        {
                            this.movementQueue.RemoveFirst();
                        }
                        break;
                    case CrplCore.STATEMENT.SUSPENDMOVE:
                        {
                            int intFromStack199 = this.GetIntFromStack();
                            if (intFromStack199 < 0)
                            {
                                intFromStack199 = 0;
                            }
                            if (this.movementQueue.Count > 0)
                            {
                                CrplCore.Movement value5 = this.movementQueue.First.Value;
                                value5.suspendCount = intFromStack199;
                                this.movementQueue.RemoveFirst();
                                this.movementQueue.AddFirst(value5);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.CLEARQUEUEDMOVES:
                        if (this.movementQueue.Count > 1)
                        {
                            CrplCore.Movement value6 = this.movementQueue.First.Value;
                            this.movementQueue.Clear();
                            this.movementQueue.AddLast(value6);
                        }
                        break;
                    case CrplCore.STATEMENT.SETIMAGE:
                        {
                            string tagName = this.GetStringFromStack();
                            string imageURL = this.GetStringFromStack();
                            int intFromStack200 = this.GetIntFromStack();
                            UnitManager unitByUID9 = XMLHelper.GetUnitByUID(intFromStack200);
                            if (unitByUID9 is CRPLTowerManager)
                            {
                                (unitByUID9 as CRPLTowerManager).SetImage(tagName, imageURL);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.REMOVEIMAGES:
                        {
                            int intFromStack201 = this.GetIntFromStack();
                            UnitManager unitByUID10 = XMLHelper.GetUnitByUID(intFromStack201);
                            if (unitByUID10 is CRPLTowerManager)
                            {
                                (unitByUID10 as CRPLTowerManager).RemoveImages();
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETIMAGEPOSITION:
                        {
                            float floatFromStack59 = this.GetFloatFromStack();
                            float floatFromStack60 = this.GetFloatFromStack();
                            float floatFromStack61 = this.GetFloatFromStack();
                            string tagName2 = this.GetStringFromStack();
                            int intFromStack202 = this.GetIntFromStack();
                            UnitManager unitByUID11 = XMLHelper.GetUnitByUID(intFromStack202);
                            if (unitByUID11 is CRPLTowerManager && !float.IsInfinity(floatFromStack61) && !float.IsInfinity(floatFromStack60) && !float.IsInfinity(floatFromStack59))
                            {
                                CRPLTowerManager.ImageData imageData = (unitByUID11 as CRPLTowerManager).GetImageData(tagName2);
                                if (imageData != null)
                                {
                                    imageData.go.transform.localPosition = new Vector3(floatFromStack61, floatFromStack60, floatFromStack59);
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETIMAGEPOSITIONX:
                        {
                            float floatFromStack63 = this.GetFloatFromStack();
                            string tagName3 = this.GetStringFromStack();
                            int intFromStack204 = this.GetIntFromStack();
                            UnitManager unitByUID12 = XMLHelper.GetUnitByUID(intFromStack204);
                            if (unitByUID12 is CRPLTowerManager && !float.IsInfinity(floatFromStack63))
                            {
                                CRPLTowerManager.ImageData imageData2 = (unitByUID12 as CRPLTowerManager).GetImageData(tagName3);
                                if (imageData2 != null)
                                {
                                    imageData2.go.transform.localPosition = new Vector3(floatFromStack63, imageData2.go.transform.localPosition.y, imageData2.go.transform.localPosition.z);
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETIMAGEPOSITIONY:
                        {
                            float floatFromStack64 = this.GetFloatFromStack();
                            string tagName4 = this.GetStringFromStack();
                            int intFromStack205 = this.GetIntFromStack();
                            UnitManager unitByUID13 = XMLHelper.GetUnitByUID(intFromStack205);
                            if (unitByUID13 is CRPLTowerManager && !float.IsInfinity(floatFromStack64))
                            {
                                CRPLTowerManager.ImageData imageData3 = (unitByUID13 as CRPLTowerManager).GetImageData(tagName4);
                                if (imageData3 != null)
                                {
                                    imageData3.go.transform.localPosition = new Vector3(imageData3.go.transform.localPosition.x, floatFromStack64, imageData3.go.transform.localPosition.z);
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETIMAGEPOSITIONZ:
                        {
                            float floatFromStack65 = this.GetFloatFromStack();
                            string tagName5 = this.GetStringFromStack();
                            int intFromStack206 = this.GetIntFromStack();
                            UnitManager unitByUID14 = XMLHelper.GetUnitByUID(intFromStack206);
                            if (unitByUID14 is CRPLTowerManager && !float.IsInfinity(floatFromStack65))
                            {
                                CRPLTowerManager.ImageData imageData4 = (unitByUID14 as CRPLTowerManager).GetImageData(tagName5);
                                if (imageData4 != null)
                                {
                                    imageData4.go.transform.localPosition = new Vector3(imageData4.go.transform.localPosition.x, imageData4.go.transform.localPosition.y, floatFromStack65);
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETIMAGEROTATION:
                        {
                            float floatFromStack66 = this.GetFloatFromStack();
                            string tagName6 = this.GetStringFromStack();
                            int intFromStack207 = this.GetIntFromStack();
                            UnitManager unitByUID15 = XMLHelper.GetUnitByUID(intFromStack207);
                            if (unitByUID15 is CRPLTowerManager && !float.IsInfinity(floatFromStack66))
                            {
                                CRPLTowerManager.ImageData imageData5 = (unitByUID15 as CRPLTowerManager).GetImageData(tagName6);
                                if (imageData5 != null)
                                {
                                    imageData5.go.transform.eulerAngles = new Vector3(0f, 0f, floatFromStack66 * 57.29578f);
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETIMAGESCALE:
                        {
                            float floatFromStack67 = this.GetFloatFromStack();
                            float floatFromStack68 = this.GetFloatFromStack();
                            string tagName7 = this.GetStringFromStack();
                            int intFromStack208 = this.GetIntFromStack();
                            UnitManager unitByUID16 = XMLHelper.GetUnitByUID(intFromStack208);
                            if (unitByUID16 is CRPLTowerManager && !float.IsInfinity(floatFromStack68) && !float.IsInfinity(floatFromStack67))
                            {
                                CRPLTowerManager.ImageData imageData6 = (unitByUID16 as CRPLTowerManager).GetImageData(tagName7);
                                if (imageData6 != null)
                                {
                                    imageData6.go.transform.localScale = new Vector3(floatFromStack68, floatFromStack67, 1f);
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETIMAGESCALEX:
                        {
                            float floatFromStack69 = this.GetFloatFromStack();
                            string tagName8 = this.GetStringFromStack();
                            int intFromStack209 = this.GetIntFromStack();
                            UnitManager unitByUID17 = XMLHelper.GetUnitByUID(intFromStack209);
                            if (unitByUID17 is CRPLTowerManager && !float.IsInfinity(floatFromStack69))
                            {
                                CRPLTowerManager.ImageData imageData7 = (unitByUID17 as CRPLTowerManager).GetImageData(tagName8);
                                if (imageData7 != null)
                                {
                                    imageData7.go.transform.localScale = new Vector3(floatFromStack69, imageData7.go.transform.localScale.y, 1f);
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETIMAGESCALEY:
                        {
                            float floatFromStack70 = this.GetFloatFromStack();
                            string tagName9 = this.GetStringFromStack();
                            int intFromStack210 = this.GetIntFromStack();
                            UnitManager unitByUID18 = XMLHelper.GetUnitByUID(intFromStack210);
                            if (unitByUID18 is CRPLTowerManager && !float.IsInfinity(floatFromStack70))
                            {
                                CRPLTowerManager.ImageData imageData8 = (unitByUID18 as CRPLTowerManager).GetImageData(tagName9);
                                if (imageData8 != null)
                                {
                                    imageData8.go.transform.localScale = new Vector3(imageData8.go.transform.localScale.x, floatFromStack70, 1f);
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETIMAGECOLOR:
                        {
                            int intFromStack211 = this.GetIntFromStack();
                            int intFromStack212 = this.GetIntFromStack();
                            int intFromStack213 = this.GetIntFromStack();
                            int intFromStack214 = this.GetIntFromStack();
                            string tagName10 = this.GetStringFromStack();
                            int intFromStack215 = this.GetIntFromStack();
                            UnitManager unitByUID19 = XMLHelper.GetUnitByUID(intFromStack215);
                            if (unitByUID19 is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData imageData9 = (unitByUID19 as CRPLTowerManager).GetImageData(tagName10);
                                if (imageData9 != null)
                                {
                                    imageData9.go.GetComponent<CustomImageManager>().SetColor(new Color((float)intFromStack214 / 255f, (float)intFromStack213 / 255f, (float)intFromStack212 / 255f, (float)intFromStack211 / 255f));
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETIMAGEPOSITION:
                        {
                            string tagName11 = this.GetStringFromStack();
                            int intFromStack216 = this.GetIntFromStack();
                            UnitManager unitByUID20 = XMLHelper.GetUnitByUID(intFromStack216);
                            if (unitByUID20 is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData imageData10 = (unitByUID20 as CRPLTowerManager).GetImageData(tagName11);
                                if (imageData10 != null)
                                {
                                    this.stack.Push(new CrplCore.Data(imageData10.go.transform.localPosition.x));
                                    this.stack.Push(new CrplCore.Data(imageData10.go.transform.localPosition.y));
                                    this.stack.Push(new CrplCore.Data(imageData10.go.transform.localPosition.z));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data());
                                    this.stack.Push(new CrplCore.Data());
                                    this.stack.Push(new CrplCore.Data());
                                }
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                                this.stack.Push(new CrplCore.Data());
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETIMAGEPOSITIONX:
                        {
                            string tagName12 = this.GetStringFromStack();
                            int intFromStack217 = this.GetIntFromStack();
                            UnitManager unitByUID21 = XMLHelper.GetUnitByUID(intFromStack217);
                            if (unitByUID21 is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData imageData11 = (unitByUID21 as CRPLTowerManager).GetImageData(tagName12);
                                if (imageData11 != null)
                                {
                                    this.stack.Push(new CrplCore.Data(imageData11.go.transform.localPosition.x));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data());
                                }
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETIMAGEPOSITIONY:
                        {
                            string tagName13 = this.GetStringFromStack();
                            int intFromStack218 = this.GetIntFromStack();
                            UnitManager unitByUID22 = XMLHelper.GetUnitByUID(intFromStack218);
                            if (unitByUID22 is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData imageData12 = (unitByUID22 as CRPLTowerManager).GetImageData(tagName13);
                                if (imageData12 != null)
                                {
                                    this.stack.Push(new CrplCore.Data(imageData12.go.transform.localPosition.y));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data());
                                }
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETIMAGEPOSITIONZ:
                        {
                            string tagName14 = this.GetStringFromStack();
                            int intFromStack219 = this.GetIntFromStack();
                            UnitManager unitByUID23 = XMLHelper.GetUnitByUID(intFromStack219);
                            if (unitByUID23 is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData imageData13 = (unitByUID23 as CRPLTowerManager).GetImageData(tagName14);
                                if (imageData13 != null)
                                {
                                    this.stack.Push(new CrplCore.Data(imageData13.go.transform.localPosition.z));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data());
                                }
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETIMAGEROTATION:
                        {
                            string tagName15 = this.GetStringFromStack();
                            int intFromStack220 = this.GetIntFromStack();
                            UnitManager unitByUID24 = XMLHelper.GetUnitByUID(intFromStack220);
                            if (unitByUID24 is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData imageData14 = (unitByUID24 as CRPLTowerManager).GetImageData(tagName15);
                                if (imageData14 != null)
                                {
                                    this.stack.Push(new CrplCore.Data(imageData14.go.transform.eulerAngles.z * 0.0174532924f));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data());
                                }
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETIMAGESCALE:
                        {
                            string tagName16 = this.GetStringFromStack();
                            int intFromStack221 = this.GetIntFromStack();
                            UnitManager unitByUID25 = XMLHelper.GetUnitByUID(intFromStack221);
                            if (unitByUID25 is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData imageData15 = (unitByUID25 as CRPLTowerManager).GetImageData(tagName16);
                                if (imageData15 != null)
                                {
                                    this.stack.Push(new CrplCore.Data(imageData15.go.transform.localScale.x));
                                    this.stack.Push(new CrplCore.Data(imageData15.go.transform.localScale.y));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data());
                                    this.stack.Push(new CrplCore.Data());
                                }
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETIMAGESCALEX:
                        {
                            string tagName17 = this.GetStringFromStack();
                            int intFromStack222 = this.GetIntFromStack();
                            UnitManager unitByUID26 = XMLHelper.GetUnitByUID(intFromStack222);
                            if (unitByUID26 is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData imageData16 = (unitByUID26 as CRPLTowerManager).GetImageData(tagName17);
                                if (imageData16 != null)
                                {
                                    this.stack.Push(new CrplCore.Data(imageData16.go.transform.localScale.x));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data());
                                }
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETIMAGESCALEY:
                        {
                            string tagName18 = this.GetStringFromStack();
                            int intFromStack223 = this.GetIntFromStack();
                            UnitManager unitByUID27 = XMLHelper.GetUnitByUID(intFromStack223);
                            if (unitByUID27 is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData imageData17 = (unitByUID27 as CRPLTowerManager).GetImageData(tagName18);
                                if (imageData17 != null)
                                {
                                    this.stack.Push(new CrplCore.Data(imageData17.go.transform.localScale.y));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data());
                                }
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETIMAGECOLOR:
                        {
                            string tagName19 = this.GetStringFromStack();
                            int intFromStack224 = this.GetIntFromStack();
                            UnitManager unitByUID28 = XMLHelper.GetUnitByUID(intFromStack224);
                            if (unitByUID28 is CRPLTowerManager)
                            {
                                CRPLTowerManager.ImageData imageData18 = (unitByUID28 as CRPLTowerManager).GetImageData(tagName19);
                                if (imageData18 != null)
                                {
                                    Color color = imageData18.go.GetComponent<CustomImageManager>().color;
                                    this.stack.Push(new CrplCore.Data((int)(color.r * 255f)));
                                    this.stack.Push(new CrplCore.Data((int)(color.g * 255f)));
                                    this.stack.Push(new CrplCore.Data((int)(color.b * 255f)));
                                    this.stack.Push(new CrplCore.Data((int)(color.a * 255f)));
                                }
                                else
                                {
                                    this.stack.Push(new CrplCore.Data());
                                    this.stack.Push(new CrplCore.Data());
                                    this.stack.Push(new CrplCore.Data());
                                    this.stack.Push(new CrplCore.Data());
                                }
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data());
                                this.stack.Push(new CrplCore.Data());
                                this.stack.Push(new CrplCore.Data());
                                this.stack.Push(new CrplCore.Data());
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.ASCENDTOORBIT:
                        this.baseUnit.AscendToOrbit();
                        break;
                    case CrplCore.STATEMENT.DROPFROMORBIT:
                        {
                            int intFromStack225 = this.GetIntFromStack();
                            int intFromStack226 = this.GetIntFromStack();
                            this.baseUnit.DropFromOrbit(GameSpace.instance.GetWorldX(intFromStack226), GameSpace.instance.GetWorldY(intFromStack225), false);
                            break;
                        }
                    case CrplCore.STATEMENT.MAKERAIN:
                        {
                            float floatFromStack73 = this.GetFloatFromStack();
                            int num23 = this.GetIntFromStack();
                            this.MakeItRain(this.GetCreeperFromFloat(floatFromStack73), num23);
                            break;
                        }
                    case CrplCore.STATEMENT.FIREAOO:
                        {
                            int intFromStack227 = this.GetIntFromStack();
                            int intFromStack228 = this.GetIntFromStack();
                            string text9 = this.GetStringFromStack();
                            if (intFromStack228 >= 0 && intFromStack227 >= 0 && intFromStack228 < GameSpace.GAMESPACE_WIDTH && intFromStack227 < GameSpace.GAMESPACE_HEIGHT)
                            {
                                string text10 = text9.ToUpper();
                                if (text10 == "FREEZE")
                                {
                                    GameSpace.instance.FireOrbitalWeapon(1, intFromStack228, intFromStack227, true);
                                }
                                else if (text10 == "MASS")
                                {
                                    GameSpace.instance.FireOrbitalWeapon(2, intFromStack228, intFromStack227, true);
                                }
                                else if (text10 == "CONVERT")
                                {
                                    GameSpace.instance.FireOrbitalWeapon(3, intFromStack228, intFromStack227, true);
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.FAILMISSION:
                        GameSpace.instance.FailMission();
                        break;
                    case CrplCore.STATEMENT.PLAYSOUND:
                        {
                            string str = this.GetStringFromStack();
                            CustomSounds.Play(str);
                            break;
                        }
                    case CrplCore.STATEMENT.SHOWCONVERSATION:
                        if (this.baseUnit is CRPLTowerManager)
                        {
                            (this.baseUnit as CRPLTowerManager).ShowMessageDialog();
                        }
                        break;
                    case CrplCore.STATEMENT.ADDCONVERSATIONMESSAGE:
                        {
                            string text11 = this.GetStringFromStack();
                            int intFromStack229 = this.GetIntFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).AddMessageDialogMessage(intFromStack229, text11);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.CLEARCONVERSATION:
                        if (this.baseUnit is CRPLTowerManager)
                        {
                            (this.baseUnit as CRPLTowerManager).ClearMessageDialog();
                        }
                        break;
                    case CrplCore.STATEMENT.DESTROYCONVERSATION:
                        if (this.baseUnit is CRPLTowerManager)
                        {
                            (this.baseUnit as CRPLTowerManager).DestroyMessageDialog();
                        }
                        break;
                    case CrplCore.STATEMENT.SHOWOPENINGCONVERSATION:
                        {
                            MessageDialogManager component = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
                            if (component.messages.Count > 0)
                            {
                                component.currentMessage = 0;
                                component.Show();
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.CLOSEOPENINGCONVERSATION:
                        if (MessageDialogManager.messageDialogManagerShowing)
                        {
                            UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>().Hide();
                        }
                        break;
                    case CrplCore.STATEMENT.SETPOPUPTEXT:
                        {
                            string popupText = this.GetStringFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).popupText = popupText;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETPOPUPTEXTX:
                        {
                            float popupTextX = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).popupTextX = popupTextX;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETPOPUPTEXTY:
                        {
                            float popupTextY = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).popupTextY = popupTextY;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETPOPUPTEXTALWAYSVISIBLE:
                        {
                            int intFromStack230 = this.GetIntFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).popupTextAlwaysVisible = (intFromStack230 != 0);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTEXT:
                        {
                            string text12 = this.GetStringFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).text = text12;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTEXTCOLOR:
                        {
                            int intFromStack231 = this.GetIntFromStack();
                            int intFromStack232 = this.GetIntFromStack();
                            int intFromStack233 = this.GetIntFromStack();
                            int intFromStack234 = this.GetIntFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).textColor = new Color((float)intFromStack234 / 255f, (float)intFromStack233 / 255f, (float)intFromStack232 / 255f, (float)intFromStack231 / 255f);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTEXTSIZE:
                        {
                            float textSize = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).textSize = textSize;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTEXTX:
                        {
                            float textX = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).textX = textX;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTEXTY:
                        {
                            float textY = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).textY = textY;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTEXTZ:
                        {
                            float textZ = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).textZ = textZ;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTEXTANCHOR:
                        {
                            string textAnchor = this.GetStringFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).textAnchor = textAnchor;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTEXTALIGNMENT:
                        {
                            string textAlignment = this.GetStringFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).textAlignment = textAlignment;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTEXTROTATION:
                        {
                            float textRotation = this.GetFloatFromStack();
                            if (this.baseUnit is CRPLTowerManager)
                            {
                                (this.baseUnit as CRPLTowerManager).textRotation = textRotation;
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SHOWMESSAGE:
                        {
                            GameSpace.instance.messageY = this.GetFloatFromStack();
                            GameSpace.instance.messageX = this.GetFloatFromStack();
                            string text13 = this.GetStringFromStack();
                            text13 = text13.Replace("\\n", "\n");
                            text13 = text13.Replace("\\t", "\t");
                            GameSpace.instance.message = text13;
                            GameSpace.instance.messageDismissible = false;
                            break;
                        }
                    case CrplCore.STATEMENT.SHOWMESSAGEDISMISSIBLE:
                        {
                            GameSpace.instance.messageY = this.GetFloatFromStack();
                            GameSpace.instance.messageX = this.GetFloatFromStack();
                            string text14 = this.GetStringFromStack();
                            text14 = text14.Replace("\\n", "\n");
                            text14 = text14.Replace("\\t", "\t");
                            GameSpace.instance.message = text14;
                            GameSpace.instance.messageDismissible = true;
                            break;
                        }
                    case CrplCore.STATEMENT.WASMESSAGEDISMISSED:
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.messageDismissed ? 1 : 0));
                        GameSpace.instance.messageDismissed = false;
                        break;
                    case CrplCore.STATEMENT.CONVERSATIONSHOWING:
                        {
                            GameObject gameObject = UberFind.Find("UI Root (2D)", "MessageDialogPanel");
                            int num24 = 0;
                            for (int l = 0; l < gameObject.transform.childCount && num24 == 0; l++)
                            {
                                if (gameObject.transform.GetChild(l).gameObject.activeSelf)
                                {
                                    this.stack.Push(new CrplCore.Data(1));
                                    num24 = 1;
                                }
                            }
                            if (num24 == 0)
                            {
                                this.stack.Push(new CrplCore.Data(0));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SHOWGAMEEVENTTAG:
                        {
                            float floatFromStack74 = this.GetFloatFromStack();
                            float floatFromStack75 = this.GetFloatFromStack();
                            string type2 = this.GetStringFromStack();
                            string title2 = this.GetStringFromStack();
                            string message = this.GetStringFromStack();
                            string tagName20 = this.GetStringFromStack();
                            this.CreateGameEventTag(tagName20, message, title2, type2, floatFromStack75, floatFromStack74);
                            break;
                        }
                    case CrplCore.STATEMENT.CREATEINDICATORARROW:
                        {
                            float floatFromStack76 = this.GetFloatFromStack();
                            float floatFromStack77 = this.GetFloatFromStack();
                            string text15 = this.GetStringFromStack();
                            GameObject gameObject2 = IndicatorArrowManager.Create("indicatorarrow_" + text15);
                            if (gameObject2 != null)
                            {
                                gameObject2.transform.localPosition = new Vector3(floatFromStack77 - (float)(Screen.width / 2), floatFromStack76 - (float)(Screen.height / 2), -1f);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.DESTROYINDICATORARROW:
                        {
                            string tag = this.GetStringFromStack();
                            IndicatorArrowManager.Destroy("indicatorarrow_" + tag);
                            break;
                        }
                    case CrplCore.STATEMENT.GETCURRENTBUILDTAB:
                        if (GameSpace.instance.infrastructureTab.transform.localPosition.x > -1f)
                        {
                            this.stack.Push(new CrplCore.Data("STRUCTURE"));
                        }
                        else if (GameSpace.instance.weaponsTab.transform.localPosition.x > -1f)
                        {
                            this.stack.Push(new CrplCore.Data("WEAPONS"));
                        }
                        else if (GameSpace.instance.titansTab.transform.localPosition.x > -1f)
                        {
                            this.stack.Push(new CrplCore.Data("TITANS"));
                        }
                        else if (GameSpace.instance.orbitalTab.transform.localPosition.x > -1f)
                        {
                            this.stack.Push(new CrplCore.Data("ORBITAL"));
                        }
                        else
                        {
                            this.stack.Push(new CrplCore.Data("NONE"));
                        }
                        break;
                    case CrplCore.STATEMENT.DESTROY:
                        {
                            int intFromStack235 = this.GetIntFromStack();
                            int fromUid2 = this.GetIntFromStack();
                            this.DestroyUnit(fromUid2, intFromStack235);
                            break;
                        }
                    case CrplCore.STATEMENT.DESTROYALLENEMYUNITS:
                        {
                            int intFromStack236 = this.GetIntFromStack();
                            List<UnitManager> nullifierTargets = NullifierManager.GetNullifierTargets(0, 0, 100000);
                            if (nullifierTargets != null)
                            {
                                foreach (UnitManager unitManager in nullifierTargets)
                                {
                                    if (!unitManager.destroyed)
                                    {
                                        this.DestroyUnit(unitManager, intFromStack236);
                                    }
                                }
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.DAMAGE:
                        {
                            float floatFromStack78 = this.GetFloatFromStack();
                            int fromUid3 = this.GetIntFromStack();
                            this.DamageUnit(fromUid3, floatFromStack78);
                            break;
                        }
                    case CrplCore.STATEMENT.ARTIFACTCOLLECTED:
                    {
                        string name = this.GetStringFromStack();
                        if (ArtifactStats.GetData(name) != null)
                        {
                            this.stack.Push(new CrplCore.Data(1));
                        }
                        else
                        {
                            this.stack.Push(new CrplCore.Data(0));
                        }
                        break;
                    }
                    case CrplCore.STATEMENT.SETBUILDLIMIT:
                        {
                            int intFromStack237 = this.GetIntFromStack();
                            if (intFromStack237 < -1)
                            {
                                intFromStack237 = -1;
                            }
                            string key5 = this.GetStringFromStack().ToUpper();
                            if (CrplCore.UNITS.ContainsKey(key5))
                            {
                                string key6 = CrplCore.UNITS[key5];
                                UnitSettings.SetUnitLimit(key6, intFromStack237);
                            }
                            else if (key5 == "COMMANDNODE")
                            {
                                UnitSettings.SetUnitLimit(UnitSettings.UNIT_COMMANDNODE, intFromStack237);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETTECHLIMIT:
                    {
                        string value7 = this.GetStringFromStack();
                        if (value7.ToUpper() == "ENERGYSTORAGE")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.techLimits["TechEnergyStorage"]));
                        }
                        else if (value7.ToUpper() == "ACSTORAGE")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.techLimits["TechACStorage"]));
                        }
                        else if (value7.ToUpper() == "PACKETSPEED")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.techLimits["TechPacketSpeed"]));
                        }
                        else if (value7.ToUpper() == "ENERGYEFFICIENCY")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.techLimits["TechEnergyEfficiency"]));
                        }
                        else if (value7.ToUpper() == "OREEFFICIENCY")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.techLimits["TechOreEfficiency"]));
                        }
                        else if (value7.ToUpper() == "BUILDSPEED")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.techLimits["TechBuildSpeed"]));
                        }
                        else if (value7.ToUpper() == "MOVESPEED")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.techLimits["TechMoveSpeed"]));
                        }
                        else if (value7.ToUpper() == "FIRERATE")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.techLimits["TechFireRate"]));
                        }
                        else if (value7.ToUpper() == "FIRERANGE")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.techLimits["TechFireRange"]));
                        }
                        else if (value7.ToUpper() == "SINGULARITY")
                        {
                            this.stack.Push(new CrplCore.Data(UnitSettings.allowSingularity ? 1 : 0));
                        }
                        else
                        {
                            this.stack.Push(new CrplCore.Data(0));
                        }
                        break;
                    }
                    case CrplCore.STATEMENT.SETTECHLIMIT:
                    {
                        int intFromStack238 = this.GetIntFromStack();
                        string value8 = this.GetStringFromStack();
                        if (intFromStack238 < -1)
                        {
                            intFromStack238 = -1;
                        }
                        if (value8.ToUpper() == "ENERGYSTORAGE")
                        {
                            UnitSettings.techLimits["TechEnergyStorage"] = intFromStack238;
                        }
                        else if (value8.ToUpper() == "ACSTORAGE")
                        {
                            UnitSettings.techLimits["TechACStorage"] = intFromStack238;
                        }
                        else if (value8.ToUpper() == "PACKETSPEED")
                        {
                            UnitSettings.techLimits["TechPacketSpeed"] = intFromStack238;
                        }
                        else if (value8.ToUpper() == "ENERGYEFFICIENCY")
                        {
                            if (intFromStack238 > 10)
                            {
                                intFromStack238 = 10;
                            }
                            UnitSettings.techLimits["TechEnergyEfficiency"] = intFromStack238;
                        }
                        else if (value8.ToUpper() == "OREEFFICIENCY")
                        {
                            if (intFromStack238 > 10)
                            {
                                intFromStack238 = 10;
                            }
                            UnitSettings.techLimits["TechOreEfficiency"] = intFromStack238;
                        }
                        else if (value8.ToUpper() == "BUILDSPEED")
                        {
                            if (intFromStack238 > 10)
                            {
                                intFromStack238 = 10;
                            }
                            UnitSettings.techLimits["TechBuildSpeed"] = intFromStack238;
                        }
                        else if (value8.ToUpper() == "MOVESPEED")
                        {
                            if (intFromStack238 > 5)
                            {
                                intFromStack238 = 5;
                            }
                            UnitSettings.techLimits["TechMoveSpeed"] = intFromStack238;
                        }
                        else if (value8.ToUpper() == "FIRERATE")
                        {
                            if (intFromStack238 > 5)
                            {
                                intFromStack238 = 5;
                            }
                            UnitSettings.techLimits["TechFireRate"] = intFromStack238;
                        }
                        else if (value8.ToUpper() == "FIRERANGE")
                        {
                            if (intFromStack238 > 5)
                            {
                                intFromStack238 = 5;
                            }
                            UnitSettings.techLimits["TechFireRange"] = intFromStack238;
                        }
                        else if (value8.ToUpper() == "SINGULARITY")
                        {
                            UnitSettings.allowSingularity = (intFromStack238 != 0);
                        }
                        break;
                    }
                    case CrplCore.STATEMENT.DISTANCE:
                        {
                            float floatFromStack79 = this.GetFloatFromStack();
                            float floatFromStack80 = this.GetFloatFromStack();
                            float floatFromStack81 = this.GetFloatFromStack();
                            float floatFromStack82 = this.GetFloatFromStack();
                            float d = Mathf.Sqrt((floatFromStack82 - floatFromStack80) * (floatFromStack82 - floatFromStack80) + (floatFromStack81 - floatFromStack79) * (floatFromStack81 - floatFromStack79));
                            this.stack.Push(new CrplCore.Data(d));
                            break;
                        }
                    case CrplCore.STATEMENT.SHORTESTANGLE:
                        {
                            float floatFromStack83 = this.GetFloatFromStack();
                            float floatFromStack84 = this.GetFloatFromStack();
                            this.stack.Push(new CrplCore.Data(Util.AngleSpan(floatFromStack84 * 57.29578f, floatFromStack83 * 57.29578f) * 0.0174532924f));
                            break;
                        }
                    case CrplCore.STATEMENT.CONCAT:
                        {
                            string str2 = this.GetStringFromStack();
                            string str3 = this.GetStringFromStack();
                            string value9 = str3 + str2;
                            this.stack.Push(new CrplCore.Data(value9));
                            break;
                        }
                    case CrplCore.STATEMENT.SUBSTRING:
                        {
                            int intFromStack239 = this.GetIntFromStack();
                            int intFromStack240 = this.GetIntFromStack();
                            string text16 = this.GetStringFromStack();
                            if (intFromStack240 < 0 || intFromStack239 < 0 || intFromStack240 + intFromStack239 > text16.Length)
                            {
                                this.stack.Push(new CrplCore.Data(string.Empty));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(text16.Substring(intFromStack240, intFromStack239)));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.STARTSWITH:
                        {
                            string value10 = this.GetStringFromStack();
                            string text17 = this.GetStringFromStack();
                            this.stack.Push(new CrplCore.Data(text17.StartsWith(value10) ? 1 : 0));
                            break;
                        }
                    case CrplCore.STATEMENT.ENDSWITH:
                        {
                            string value11 = this.GetStringFromStack();
                            string text18 = this.GetStringFromStack();
                            this.stack.Push(new CrplCore.Data(text18.EndsWith(value11) ? 1 : 0));
                            break;
                        }
                    case CrplCore.STATEMENT.SPLIT:
                        {
                            string s3 = this.GetStringFromStack();
                            string text19 = this.GetStringFromStack();
                            string[] array = text19.Split(s3.ToCharArray());
                            List<CrplCore.Data> list = new List<CrplCore.Data>();
                            foreach (string value12 in array)
                            {
                                list.Add(new CrplCore.Data(value12));
                            }
                            this.stack.Push(new CrplCore.Data(list));
                            break;
                        }
                    case CrplCore.STATEMENT.STRINGTOLIST:
                        {
                            string text20 = this.GetStringFromStack();
                            List<CrplCore.Data> list2 = new List<CrplCore.Data>();
                            for (int m = 0; m < text20.Length; m++)
                            {
                                list2.Add(new CrplCore.Data(text20.Substring(m, 1)));
                            }
                            this.stack.Push(new CrplCore.Data(list2));
                            break;
                        }
                    case CrplCore.STATEMENT.STRINGLENGTH:
                    {
                        string text21 = this.GetStringFromStack();
                        this.stack.Push(new CrplCore.Data(text21.Length));
                        break;
                    }
                    case CrplCore.STATEMENT.TOUPPER:
                    {
                        string text22 = this.GetStringFromStack();
                        this.stack.Push(new CrplCore.Data(text22.ToUpper()));
                        break;
                    }
                    case CrplCore.STATEMENT.TOLOWER:
                    {
                        string text23 = this.GetStringFromStack();
                        this.stack.Push(new CrplCore.Data(text23.ToLower()));
                        break;
                    }
                    case CrplCore.STATEMENT.STRINGREPLACE:
                        {
                            string str4 = this.GetStringFromStack();
                            string oldValue = this.GetStringFromStack();
                            string text24 = this.GetStringFromStack();
                            if (oldValue == string.Empty)
                            {
                                this.stack.Push(new CrplCore.Data(text24));
                            }
                            else
                            {
                                this.stack.Push(new CrplCore.Data(text24.Replace(oldValue, str4)));
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.SETTIMER0:
                        {
                            int intFromStack241 = this.GetIntFromStack();
                            if (intFromStack241 < 0)
                            {
                                intFromStack241 = 0;
                            }
                            this.timers[0] = intFromStack241;
                            break;
                        }
                    case CrplCore.STATEMENT.SETTIMER1:
                        {
                            int intFromStack242 = this.GetIntFromStack();
                            if (intFromStack242 < 0)
                            {
                                intFromStack242 = 0;
                            }
                            this.timers[1] = intFromStack242;
                            break;
                        }
                    case CrplCore.STATEMENT.SETTIMER2:
                        {
                            int intFromStack243 = this.GetIntFromStack();
                            if (intFromStack243 < 0)
                            {
                                intFromStack243 = 0;
                            }
                            this.timers[2] = intFromStack243;
                            break;
                        }
                    case CrplCore.STATEMENT.SETTIMER3:
                        {
                            int intFromStack244 = this.GetIntFromStack();
                            if (intFromStack244 < 0)
                            {
                                intFromStack244 = 0;
                            }
                            this.timers[3] = intFromStack244;
                            break;
                        }
                    case CrplCore.STATEMENT.GETTIMER0:
                        this.stack.Push(new CrplCore.Data(this.timers[0]));
                        break;
                    case CrplCore.STATEMENT.GETTIMER1:
                        this.stack.Push(new CrplCore.Data(this.timers[1]));
                        break;
                    case CrplCore.STATEMENT.GETTIMER2:
                        this.stack.Push(new CrplCore.Data(this.timers[2]));
                        break;
                    case CrplCore.STATEMENT.GETTIMER3:
                        this.stack.Push(new CrplCore.Data(this.timers[3]));
                        break;
                    case CrplCore.STATEMENT.ISEDITMODE:
                        this.stack.Push(new CrplCore.Data(GameSpace.GetEditMode() ? 1 : 0));
                        break;
                    case CrplCore.STATEMENT.SETSYSTEMINHIBITED:
                        {
                            int intFromStack245 = this.GetIntFromStack();
                            if (GameSpace.systemGUIDToUninhibit != null && GameSpace.systemGUIDToUninhibit != string.Empty && SectorManager.ID == 1)
                            {
                                InhibitedManager.SetInhibited(GameSpace.systemGUIDToUninhibit, intFromStack245 != 0);
                            }
                            break;
                        }
                    case CrplCore.STATEMENT.GETINHIBITORCOUNT:
                        this.stack.Push(new CrplCore.Data(GameSpace.instance.inhibitors.Count));
                        break;
                    case CrplCore.STATEMENT.FUNC:
                        if (this.callStack.Count == 0)
                        {
                            this.currentCommandIndex = this.commands.Count;
                        }
                        else
                        {
                            this.currentCommandIndex = this.callStack.Pop();
                        }
                        break;
                    case CrplCore.STATEMENT.CALL:
                        this.callStack.Push(this.currentCommandIndex);
                        this.currentCommandIndex = this.funcTable[command.data.GetString().ToUpper()];
                        break;
                    case CrplCore.STATEMENT.RETURN:
                        if (command.data != null)
                        {
                            this.currentCommandIndex = command.data.GetInt();
                            if (this.currentCommandIndex < this.commands.Count)
                            {
                                if (this.commands[this.currentCommandIndex].statement == CrplCore.STATEMENT.ENDWHILE)
                                {
                                    this.whileStack.Pop();
                                }
                                else if (this.commands[this.currentCommandIndex].statement == CrplCore.STATEMENT.LOOP)
                                {
                                    this.loopStack.Pop();
                                    this.loopStack.Pop();
                                    this.loopStack.Pop();
                                }
                            }
                        }
                        if (this.callStack.Count == 0)
                        {
                            this.currentCommandIndex = this.commands.Count;
                        }
                        else
                        {
                            this.currentCommandIndex = this.callStack.Pop();
                        }
                        break;
                    case CrplCore.STATEMENT.RESERVED0:
                        {
                            int intFromStack246 = this.GetIntFromStack();
                            break;
                        }
                    case CrplCore.STATEMENT.RESERVED1:
                        {
                            int intFromStack247 = this.GetIntFromStack();
                            break;
                        }
                    case CrplCore.STATEMENT.RESERVED2:
                        {
                            int intFromStack248 = this.GetIntFromStack();
                            break;
                        }
                    case CrplCore.STATEMENT.RESERVED3:
                        break;
                    case CrplCore.STATEMENT.RESERVED4:
                        break;
                    case CrplCore.STATEMENT.RESERVED5:
                        break;
                    case CrplCore.STATEMENT.RESERVED6:
                        break;
                    case CrplCore.STATEMENT.RESERVED7:
                        break;
                    case CrplCore.STATEMENT.RESERVED8:
                        break;
                    case CrplCore.STATEMENT.CONST_COORDX:
                        this.stack.Push(new CrplCore.Data(0));
                        break;
                    case CrplCore.STATEMENT.CONST_COORDY:
                        this.stack.Push(new CrplCore.Data(1));
                        break;
                    case CrplCore.STATEMENT.CONST_PIXELCOORDX:
                        this.stack.Push(new CrplCore.Data(2));
                        break;
                    case CrplCore.STATEMENT.CONST_PIXELCOORDY:
                        this.stack.Push(new CrplCore.Data(3));
                        break;
                    case CrplCore.STATEMENT.CONST_ISBUILDING:
                        this.stack.Push(new CrplCore.Data(4));
                        break;
                    case CrplCore.STATEMENT.CONST_BUILDCOST:
                        this.stack.Push(new CrplCore.Data(5));
                        break;
                    case CrplCore.STATEMENT.CONST_CONNECTABLE:
                        this.stack.Push(new CrplCore.Data(6));
                        break;
                    case CrplCore.STATEMENT.CONST_REQUESTPACKETS:
                        this.stack.Push(new CrplCore.Data(7));
                        break;
                    case CrplCore.STATEMENT.CONST_REQUESTACPACKETS:
                        this.stack.Push(new CrplCore.Data(8));
                        break;
                    case CrplCore.STATEMENT.CONST_PACKETREQUESTDELAY:
                        this.stack.Push(new CrplCore.Data(9));
                        break;
                    case CrplCore.STATEMENT.CONST_ACPACKETREQUESTDELAY:
                        this.stack.Push(new CrplCore.Data(10));
                        break;
                    case CrplCore.STATEMENT.CONST_CANREQUESTAMMO:
                        this.stack.Push(new CrplCore.Data(11));
                        break;
                    case CrplCore.STATEMENT.CONST_HEALRATE:
                        this.stack.Push(new CrplCore.Data(14));
                        break;
                    case CrplCore.STATEMENT.CONST_ISDESTROYED:
                        this.stack.Push(new CrplCore.Data(12));
                        break;
                    case CrplCore.STATEMENT.CONST_ISLANDED:
                        this.stack.Push(new CrplCore.Data(13));
                        break;
                    case CrplCore.STATEMENT.CONST_HEALTH:
                        this.stack.Push(new CrplCore.Data(15));
                        break;
                    case CrplCore.STATEMENT.CONST_MAXHEALTH:
                        this.stack.Push(new CrplCore.Data(16));
                        break;
                    case CrplCore.STATEMENT.CONST_AMMO:
                        this.stack.Push(new CrplCore.Data(17));
                        break;
                    case CrplCore.STATEMENT.CONST_MAXAMMO:
                        this.stack.Push(new CrplCore.Data(18));
                        break;
                    case CrplCore.STATEMENT.CONST_AMMOAC:
                        this.stack.Push(new CrplCore.Data(19));
                        break;
                    case CrplCore.STATEMENT.CONST_MAXAMMOAC:
                        this.stack.Push(new CrplCore.Data(20));
                        break;
                    case CrplCore.STATEMENT.CONST_CREATEPZ:
                        this.stack.Push(new CrplCore.Data(21));
                        break;
                    case CrplCore.STATEMENT.CONST_DESTROYONDAMAGE:
                        this.stack.Push(new CrplCore.Data(22));
                        break;
                    case CrplCore.STATEMENT.CONST_TAKEMAPSPACE:
                        this.stack.Push(new CrplCore.Data(23));
                        break;
                    case CrplCore.STATEMENT.CONST_CELLWIDTH:
                        this.stack.Push(new CrplCore.Data(24));
                        break;
                    case CrplCore.STATEMENT.CONST_CELLHEIGHT:
                        this.stack.Push(new CrplCore.Data(25));
                        break;
                    case CrplCore.STATEMENT.CONST_SUPPORTSDIGITALIS:
                        this.stack.Push(new CrplCore.Data(26));
                        break;
                    case CrplCore.STATEMENT.CONST_NULLIFIERDAMAGES:
                        this.stack.Push(new CrplCore.Data(28));
                        break;
                    case CrplCore.STATEMENT.CONST_NULLIFIERDAMAGEAMT:
                        this.stack.Push(new CrplCore.Data(29));
                        break;
                    case CrplCore.STATEMENT.CONST_SNIPERTARGET:
                        this.stack.Push(new CrplCore.Data(30));
                        break;
                    case CrplCore.STATEMENT.CONST_SNIPERIGNORELOS:
                        this.stack.Push(new CrplCore.Data(31));
                        break;
                    case CrplCore.STATEMENT.CONST_BEAMTARGET:
                        this.stack.Push(new CrplCore.Data(32));
                        break;
                    case CrplCore.STATEMENT.CONST_THORTARGET:
                        this.stack.Push(new CrplCore.Data(33));
                        break;
                    case CrplCore.STATEMENT.CONST_DESTROYMODE:
                        this.stack.Push(new CrplCore.Data(34));
                        break;
                    case CrplCore.STATEMENT.CONST_COUNTSFORVICTORY:
                        this.stack.Push(new CrplCore.Data(27));
                        break;
                    case CrplCore.STATEMENT.CONST_SHOWHEALTHBAR:
                        this.stack.Push(new CrplCore.Data(35));
                        break;
                    case CrplCore.STATEMENT.CONST_SHOWAMMOBAR:
                        this.stack.Push(new CrplCore.Data(36));
                        break;
                    case CrplCore.STATEMENT.CONST_SHOWAMMOACBAR:
                        this.stack.Push(new CrplCore.Data(37));
                        break;
                }
                if (this.baseUnit == null)
                {
                    break;
                }
                if (executedCount >= MAX_COMMANDS)
                {
                    this.traceQueue.Enqueue("WARNING: Exceeded max number of instructions(" + MAX_COMMANDS + ") per game loop.");
                }
                this.currentCommandIndex++;
                if (this.currentCommandIndex >= this.commands.Count || executedCount >= MAX_COMMANDS)
                {
                    this.currentCommandIndex = 0;
                    this.stack.Clear();
                    this.callStack.Clear();
                    this.whileStack.Clear();
                    this.loopStack.Clear();
                    if (!this.bypassDelay)
                    {
                        this.delay = 0;
                        this.currentDelayCount = 0;
                        break;
                    }
                    this.currentCommandIndex = this.bypassDelaycci;
                    break;
                }
                else
                {
                    if (!this.bypassDelay && this.delay > 0)
                    {
                        break;
                    }
                }
            }
            if (this.createdUnits.Count > 0)
            {
                foreach (UnitManager unitManager2 in this.createdUnits)
                {
                    if (unitManager2 is CRPLTowerManager && (unitManager2 as CRPLTowerManager).crplCores != null)
                    {
                        foreach (CrplCore crplCore in (unitManager2 as CRPLTowerManager).crplCores)
                        {
                            crplCore.PreGameUpdate();
                        }
                    }
                    unitManager2.GameUpdate();
                }
                this.createdUnits.Clear();
            }
        }
    }
}
