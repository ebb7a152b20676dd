-- Stand-in for the QUIK terminal's Lua functions that the QuikFixServer module calls: not QUIK.
-- The settings script or input lines fill: securities['CLASS|SEC'] (getSecurityInfo's row: name,
-- min_price_step, lot_size ...), accounts[trade account] = firm, quotes['CLASS|SEC'] (getQuoteLevel2's
-- row), params['CLASS|SEC'][NAME] (getParamEx's value).
securities, accounts, quotes, params, orders = {}, {}, {}, {}, {}
local last_order, last_trade = 0, 0

function getSecurityInfo(c, s)
  local t = securities[c .. '|' .. s]
  if t then t.class_code, t.code = c, s end
  return t
end

function getClassesList()
  local seen, list = {}, ''
  for key in pairs(securities) do
    local c = key:match('^[^|]*')
    if not seen[c] then seen[c], list = true, list .. c .. ',' end
  end
  return list
end

function getQuoteLevel2(c, s) return quotes[c .. '|' .. s] or { bid_count = '0', offer_count = '0' } end

function getParamEx(c, s, p) local t = params[c .. '|' .. s] or {}
  return { param_type = '1', param_value = tostring(t[p] or 0), param_image = tostring(t[p] or ''), result = t[p] and '1' or '0' } end

-- A new order fills at once, at the best opposite quote, as far as that level's quantity goes,
-- when its price reaches it (a market order always does); the rest stays active.
local function fill(o)
  local q = quotes[o.class_code .. '|' .. o.sec_code] or {}
  local sell = o.flags & 4 ~= 0
  local level = sell and (q.bid or {})[tonumber(q.bid_count) or 0] or (not sell and (q.offer or {})[1])
  if not level or (o.flags & 8 ~= 0 and (sell and o.price > tonumber(level.price) or not sell and o.price < tonumber(level.price))) then return end
  local qty = math.min(o.balance, tonumber(level.quantity))
  last_trade = last_trade + 1
  OnMyTrade({ trade_num = last_trade, order_num = o.order_num, flags = sell and 4 or 0, price = tonumber(level.price), qty = qty,
    account = o.account, firmid = o.firmid, client_code = o.client_code, brokerref = o.brokerref, sec_code = o.sec_code, class_code = o.class_code })
  o.balance = o.balance - qty
  if o.balance == 0 then o.flags = o.flags - 1 end
  OnOrder(o)
end

-- Checks the transaction as QUIK does before taking it (an answer other than '' refuses it), then
-- answers through OnTransReply and OnOrder/OnStopOrder; a kill of an order that isn't active gets
-- status 4.
function sendTransaction(t)
  local id, key = tonumber(t.TRANS_ID), (t.CLASSCODE or '') .. '|' .. (t.SECCODE or '')
  if not id then return 'TRANS_ID is wrong' end
  if not securities[key] then return 'Unknown security ' .. key end
  local stop = t.ACTION == 'NEW_STOP_ORDER' or t.ACTION == 'KILL_STOP_ORDER'
  local reply = { trans_id = id, status = 3, class_code = t.CLASSCODE, sec_code = t.SECCODE, account = t.ACCOUNT, brokerref = t.CLIENT_CODE }
  if t.ACTION == 'NEW_ORDER' or t.ACTION == 'NEW_STOP_ORDER' then
    local qty, price = math.tointeger(tonumber(t.QUANTITY)), tonumber(t.PRICE)
    if not accounts[t.ACCOUNT] then return 'Unknown account ' .. tostring(t.ACCOUNT) end
    if not qty or qty <= 0 or not price or (t.OPERATION ~= 'B' and t.OPERATION ~= 'S') or (stop and not tonumber(t.STOPPRICE)) then
      return 'Wrong OPERATION, PRICE, QUANTITY or STOPPRICE' end
    last_order = last_order + 1
    local o = { order_num = last_order, trans_id = id, class_code = t.CLASSCODE, sec_code = t.SECCODE, account = t.ACCOUNT,
      firmid = accounts[t.ACCOUNT], client_code = (t.CLIENT_CODE or ''):match('^[^/]*'), brokerref = t.CLIENT_CODE, price = price,
      condition_price = tonumber(t.STOPPRICE), qty = qty, balance = qty, flags = 1 + (t.OPERATION == 'S' and 4 or 0) + (t.TYPE == 'M' and 0 or 8) }
    orders[last_order], reply.order_num, reply.result_msg = o, last_order, 'Order ' .. last_order .. ' registered'
    OnTransReply(reply)
    if stop then OnStopOrder(o) else OnOrder(o) fill(o) end
  elseif t.ACTION == 'KILL_ORDER' or t.ACTION == 'KILL_STOP_ORDER' then
    local o = orders[tonumber(stop and t.STOP_ORDER_KEY or t.ORDER_KEY)]
    reply.brokerref = nil
    if not o or o.flags & 1 == 0 or (o.condition_price ~= nil) ~= stop then
      reply.status, reply.result_msg = 4, 'Order not found or not active'
      OnTransReply(reply)
      return ''
    end
    o.flags, reply.order_num, reply.result_msg = o.flags - 1, o.order_num, 'Order ' .. o.order_num .. ' killed'
    OnTransReply(reply)
    if stop then OnStopOrder(o) else OnOrder(o) end
  else
    return 'Unknown ACTION ' .. tostring(t.ACTION)
  end
  return ''
end
